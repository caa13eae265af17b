/*
 * Takes a title and address as JSON config and, when prepared, asks the browser service to open
 * that address; OnConfigure must run before OnPrepare, otherwise Url is still null.
 */
using Xamarin.Essentials.Interfaces;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// A web page with a title, such as the registration page, opened in the browser.
    /// </summary>
    public class WebViewModel : ViewModel<WebViewModel.Config>
    {
        /// <summary>
        /// Json.NET fills the get-only properties through this constructor, matching its parameter
        /// names.
        /// </summary>
        public class Config : SerializableArg
        {
            public string Title { get; }
            public string Url { get; }

            public Config(string title, string url)
            {
                Title = title;
                Url = url;
            }
        }

        private readonly IBrowser browser;

        public string Url { get; private set; }

        public WebViewModel(IBrowser browser)
        {
            this.browser = browser;
        }

        protected override void OnConfigure(Config config)
        {
            Title = config.Title;
            Url = config.Url;
        }

        protected override void OnPrepare()
        {
            browser.OpenAsync(Url);
        }
    }
}
