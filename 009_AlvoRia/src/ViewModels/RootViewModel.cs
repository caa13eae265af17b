/*
 * Groups the four tab view models under one root and passes each life-cycle call on to them, so
 * the tabs are prepared, resumed, stopped and disposed together with the root, in the fixed order
 * scan, about, account, demo.
 */
namespace AlvoRia.ViewModels
{
    /// <summary>
    /// The root screen with its four tabs. The tabs' view models live as long as the root and
    /// follow its life: prepared, resumed, stopped and disposed with it.
    /// </summary>
    public class RootViewModel : ViewModel
    {
        public ScanViewModel ScanViewModel { get; }
        public AboutViewModel AboutViewModel { get; }
        public AccountViewModel AccountViewModel { get; }
        public SelectDemoDeviceViewModel SelectDemoDeviceViewModel { get; }

        /// <summary>
        /// A new array is built on each access from the four properties, which are set once in the
        /// constructor.
        /// </summary>
        private ViewModel[] Tabs => new ViewModel[] { ScanViewModel, AboutViewModel, AccountViewModel, SelectDemoDeviceViewModel };

        public RootViewModel(ScanViewModel scanViewModel, AboutViewModel aboutViewModel,
                             AccountViewModel accountViewModel, SelectDemoDeviceViewModel selectDemoDeviceViewModel)
        {
            ScanViewModel = scanViewModel;
            AboutViewModel = aboutViewModel;
            AccountViewModel = accountViewModel;
            SelectDemoDeviceViewModel = selectDemoDeviceViewModel;
        }

        protected override void OnPrepare()
        {
            foreach (var tab in Tabs)
            {
                tab.Prepare();
            }
        }

        protected override void OnResume()
        {
            foreach (var tab in Tabs)
            {
                tab.Resume();
            }
        }

        protected override void OnStopping()
        {
            foreach (var tab in Tabs)
            {
                tab.Stop();
            }
        }

        /// <summary>
        /// The root's own Dispose(bool) runs at most once because of the base class's IsDisposed
        /// guard, and each tab's public Dispose has the same guard.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            foreach (var tab in Tabs)
            {
                tab.Dispose();
            }
        }
    }
}
