/*
 * Supplies extra crash-report metadata. It resolves the current IProduct from the app's IoC
 * container and copies its device's crash-info key/value pairs into a dictionary. When there is no
 * product or no device, it returns an empty dictionary instead.
 */
using System.Collections.Generic;
using System.Linq;
using ValviMex.Logging.AppCenter.Crashes;
using AlvoRia.Services.App;

namespace AlvoRia.Models.Products
{
    public class CrashesDeviceInfoFactory: ICrashesInfoFactory
    {
        private IApp app;
        public CrashesDeviceInfoFactory(IApp app)
        {
            this.app = app;
        }

        public Dictionary<string, string> GetCrashesInfo()
        {
            var productInfo = app.IocManager.Resolve<IProduct>();

            // ToDictionary throws if two crash-info properties yield the same key.
            return productInfo?.DeviceInfo != null
                ? productInfo.DeviceInfo.GetCrashInfoProperties().ToDictionary(x => x.Key, x => x.Value)
                : new Dictionary<string, string>();
        }
    }
}
