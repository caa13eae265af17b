using System;

namespace AlvoRia.Messages
{
    /// <summary>
    /// Asks the navigation to show the view of a view model type, handing it an optional config.
    /// </summary>
    public class PushViewModelMessage
    {
        public Type ViewModelType { get; }
        public PushSettings Settings { get; }
        public object Config { get; }

        public PushViewModelMessage(Type viewModelType, PushSettings settings = PushSettings.None, object config = null)
        {
            ViewModelType = viewModelType;
            Settings = settings;
            Config = config;
        }
    }
}
