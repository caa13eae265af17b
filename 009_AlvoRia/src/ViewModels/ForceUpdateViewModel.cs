/*
 * Shows an update notice whose button opens the configured address in the browser, and opens a
 * second address when opening the first one throws. Both addresses arrive through Config in
 * OnConfigure and are read only when Update runs.
 */
using System;
using ValviMex.Localization;
using Xamarin.Essentials.Interfaces;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// Tells the user that this app version is no longer supported and opens the store page; the
    /// fallback page is opened when the store can't be.
    /// </summary>
    public class ForceUpdateViewModel : ViewModel<ForceUpdateViewModel.Config>
    {
        public class Config : SerializableArg
        {
            public string Url { get; set; }
            public string FallbackUrl { get; set; }

            public static Config Create(string url, string fallbackUrl)
            {
                return new Config { Url = url, FallbackUrl = fallbackUrl };
            }
        }

        private readonly IBrowser browser;
        private readonly ILocalizer localizer;
        /// <summary>
        /// Set in OnConfigure; Update reads both addresses from it.
        /// </summary>
        private Config config;

        public string Message => localizer["FORCE_UPDATE_MESSAGE"];
        public string UpdateText => localizer["FORCE_UPDATE_BUTTON"];

        public ForceUpdateViewModel(IBrowser browser, ILocalizer localizer)
        {
            this.browser = browser;
            this.localizer = localizer;
        }

        protected override void OnConfigure(Config config)
        {
            this.config = config;
        }

        protected override void OnPrepare()
        {
            Title = localizer["FORCE_UPDATE_TITLE"];
        }

        public async void Update()
        {
            try
            {
                // Any exception from opening the first address leads to the fallback, not only a
                // store that cannot be opened.
                await browser.OpenAsync(config.Url);
            }
            catch (Exception)
            {
                await browser.OpenAsync(config.FallbackUrl);
            }
        }
    }
}
