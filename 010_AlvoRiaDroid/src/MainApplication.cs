using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Plugin.BLE;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using AlvoRia.Droid.Services;
using AlvoRia.Services.App;
using AlvoRia.Services.AppCenter;
using DeviceInfo = AlvoRia.Models.Products.DeviceInfo;

namespace AlvoRia.Droid
{
    /// <summary>
    /// The Android app: builds the container over the core (009) and this app's assembly, lets
    /// the navigation follow the activities and starts the services. The launcher activity is
    /// SplashScreenActivity.
    /// </summary>
    [Application]
    public class MainApplication : Application, IApp
    {
        /// <summary>
        /// Android 12's Bluetooth permissions (scan and connect), asked for as one.
        /// </summary>
        public class BluetoothPermission : Permissions.BasePlatformPermission
        {
        }

        private Bootstrapper bootstrapper;

        public IocManager IocManager { get; private set; }
        public PlatformType Platform => PlatformType.Android;
        public int SystemVersion => (int)Build.VERSION.SdkInt;
        public string AppVersion => IocManager.Resolve<IAppInfo>().VersionString;
        public bool IsEmulator => Build.Model.Contains("Android SDK built for") || Build.Model.Contains("Emulator");
        public bool UseSecurePassword => true;
        public bool HasSoundPushSupport => true;
        public bool HasFirmwareUpdateSupport => true;

        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            CrossCurrentActivity.Current.Init(this);

            bootstrapper = new Bootstrapper(this, new NativeConsoleWriter(), CrossBluetoothLE.Current, typeof(IApp).Assembly, typeof(MainApplication).Assembly);
            bootstrapper.RegisterAssemblies();
            IocManager = bootstrapper.IocManager;

            RegisterActivityLifecycleCallbacks(IocManager.Resolve<INavigationManager>());
            IocManager.Resolve<IAppCenterControl>().InitializeAppCenter();
            IocManager.Resolve<IServiceStarter>().StartServices();
            IocManager.Resolve<INativeServiceStarter>().StartServices();
        }

        public void EnterProductScope(DeviceInfo deviceInfo, Type comIfType)
        {
            IocManager.EnterProductScope(deviceInfo, comIfType);
        }

        /// <summary>
        /// Left empty: removing a system bond needs BluetoothDevice's hidden removeBond, which the
        /// Android stand-in does not have.
        /// </summary>
        public void RemoveBonding(DeviceInfo deviceInfo)
        {
        }

        public Task<PermissionStatus> CheckStatusBLEPermissionAsync()
        {
            return IocManager.Resolve<IPermissions>().CheckStatusAsync<BluetoothPermission>();
        }

        public Task<PermissionStatus> RequestBLEPermissionAsync()
        {
            return IocManager.Resolve<IPermissions>().RequestAsync<BluetoothPermission>();
        }
    }
}
