/*
 * Collects the view-model types declared as device features, plus optional corner tags per type.
 * Tags are computed from the product by callbacks. DeclareFeatureTags only accepts types already
 * passed to DeclareFeatures, so features must be declared first.
 */
using AlvoRia.Models.DeviceFeatures;
using AlvoRia.Models.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRia.Services.DeviceFeatures
{
    public class DeviceFeaturesConfig
    {
        public List<DeviceFeatureDeclaration> FeatureDeclarations { get; set; }
        public Dictionary<Type, DeviceFeatureTags> FeatureTags { get; private set; }

        public DeviceFeaturesConfig()
        {
            FeatureDeclarations = new List<DeviceFeatureDeclaration>();
            FeatureTags = new Dictionary<Type, DeviceFeatureTags>();
        }

        public void DeclareFeatures(params Type[] vmTypes)
        {
            // Every declared type starts enabled. Duplicate types are not checked here.
            FeatureDeclarations.AddRange(vmTypes.Select(vmt => new DeviceFeatureDeclaration() { VmType = vmt, Enabled = true }));
        }

        public void DeclareFeatureTags(params (Type vmType, DeviceFeatureTags tags)[] pairs)
        {
            foreach ((var vmType, var tags) in pairs)
            {
                // Example: tagging a type that was never passed to DeclareFeatures throws here. A
                // type tagged twice makes the Dictionary.Add below throw an ArgumentException.
                if (!FeatureDeclarations.Any(x => x.VmType == vmType)) throw new Exception($"{vmType} not declared for device features config");
                FeatureTags.Add(vmType, tags);
            }
        }
    }

    public class DeviceFeatureTags
    {
        private Func<IProduct, DeviceFeatureTagType>[] _featureTagFunctions;        

        public DeviceFeatureTags(
            Func<IProduct, DeviceFeatureTagType> featureTag = null,
            Func<IProduct, DeviceFeatureTagType> topRightTagCallback = null,
            Func<IProduct, DeviceFeatureTagType> bottomLeftTagCallback = null,
            Func<IProduct, DeviceFeatureTagType> bottomRightTagCallback = null)
        {
            // The array index encodes the corner: 0 is top-left (the featureTag parameter), 1 is
            // top-right, 2 is bottom-left and 3 is bottom-right. The four public methods rely on
            // this order.
            _featureTagFunctions = new Func<IProduct, DeviceFeatureTagType>[]
            {
                featureTag, topRightTagCallback, bottomLeftTagCallback, bottomRightTagCallback
            };
        }

        public DeviceFeatureTagType TopLeftTagType(IProduct product)
        {
            return GetFeatureTagType(0, product);
        }

        public DeviceFeatureTagType TopRightTagType(IProduct product)
        {
            return GetFeatureTagType(1, product);
        }

        public DeviceFeatureTagType BottomLeftTagType(IProduct product)
        {
            return GetFeatureTagType(2, product);
        }

        public DeviceFeatureTagType BottomRightTagType(IProduct product)
        {
            return GetFeatureTagType(3, product);
        }
        
        private DeviceFeatureTagType GetFeatureTagType(int index, IProduct product)
        {
            // A corner with no callback yields None, so callers never receive null.
            if (_featureTagFunctions[index] == null) return DeviceFeatureTagType.None;
            return _featureTagFunctions[index].Invoke(product);
        }
    }
}
