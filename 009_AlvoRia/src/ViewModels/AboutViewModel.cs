using System.Collections.Generic;
using ValviMex.Localization;
using AlvoRia.Services.App;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// The about tab: the app's name and version, the system version and where to get support.
    /// </summary>
    public class AboutViewModel : ViewModel
    {
        private readonly ILocalizer localizer;
        private readonly IApp app;

        public List<KeyValueViewModel> Items { get; } = new List<KeyValueViewModel>();

        public AboutViewModel(ILocalizer localizer, IApp app)
        {
            this.localizer = localizer;
            this.app = app;
        }

        protected override void OnPrepare()
        {
            Title = localizer["ABOUT"];
            Items.Add(new KeyValueViewModel { Key = localizer["APPNAME"], IsKeyVisible = false, Value = localizer["APPNAME"] });
            Items.Add(new KeyValueViewModel { Key = localizer["APP_VERSION"], Value = app.AppVersion });
            Items.Add(new KeyValueViewModel { Key = localizer["SYSTEM_VERSION"], Value = app.Platform + " " + app.SystemVersion });
            Items.Add(new KeyValueViewModel { Key = localizer["SUPPORT"], Value = localizer["SUPPORT_EMAIL_ADDRESS"] });
        }
    }
}
