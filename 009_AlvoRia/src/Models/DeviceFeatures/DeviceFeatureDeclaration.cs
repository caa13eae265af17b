using System;

namespace AlvoRia.Models.DeviceFeatures
{
    /// <summary>
    /// One entry of a product's feature menu: the view model to open and whether it can be used.
    /// </summary>
    public class DeviceFeatureDeclaration
    {
        public Type VmType { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Declares the feature of view model T. A feature that is not visible is listed disabled.
    /// </summary>
    public class DeviceFeatureDeclaration<T> : DeviceFeatureDeclaration
    {
        public DeviceFeatureDeclaration(bool isVisible = true)
        {
            VmType = typeof(T);
            Enabled = isVisible;
        }
    }
}
