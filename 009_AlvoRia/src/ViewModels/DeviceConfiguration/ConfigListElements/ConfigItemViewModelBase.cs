using System;
using System.ComponentModel;
using ValviMex.Localization;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// A row of the configuration list. It passes on the changes of its item, so the list can
    /// refresh the row and save bookmarks.
    /// </summary>
    public abstract class ConfigItemViewModelBase : INotifyPropertyChanged, IConfigItemViewModel, IDisposable
    {
        protected readonly ConfigurationHandler configurationHandler;
        protected readonly ILocalizer localizer;
        private ConfigurationItem configurationItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConfigurationItem ConfigurationItem
        {
            get => configurationItem;
            set
            {
                if (configurationItem != null)
                {
                    configurationItem.PropertyChanged -= ConfigurationItem_PropertyChanged;
                }
                configurationItem = value;
                if (configurationItem != null)
                {
                    configurationItem.PropertyChanged += ConfigurationItem_PropertyChanged;
                }
            }
        }

        public bool IsBookmarked
        {
            get => ConfigurationItem.IsBookmarked;
            set => ConfigurationItem.IsBookmarked = value;
        }

        /// <summary>
        /// The icon of the item's way to the device: sent, on its way or failed.
        /// </summary>
        public string SyncIcon => ConfigurationItem.Synchronized switch
        {
            Synchronized.Failed => "ic_sync_failed_24_dp",
            Synchronized.Pending => "ic_sync_possible_24_dp",
            Synchronized.Active => "ic_autorenew_blue",
            _ => null
        };

        protected ConfigItemViewModelBase(ConfigurationHandler configurationHandler, ILocalizer localizer, ConfigurationItem configurationItem)
        {
            this.configurationHandler = configurationHandler;
            this.localizer = localizer;
            ConfigurationItem = configurationItem;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ConfigurationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Stops passing on the item's changes; the item stays.
        /// </summary>
        public void Dispose()
        {
            configurationItem.PropertyChanged -= ConfigurationItem_PropertyChanged;
        }
    }

    /// <summary>
    /// A parameter shown as text; a tap lets the user change it, and a value the parameter
    /// accepts is written to the device.
    /// </summary>
    public abstract class ParamViewModelBase : ConfigItemViewModelBase, IStringDescribedParameter
    {
        protected ParameterBaseControl Parameter => (ParameterBaseControl)ConfigurationItem;

        public string Text => localizer[Parameter.Name];
        public string Description => localizer[string.IsNullOrEmpty(Parameter.Description) ? Parameter.Terms : Parameter.Description];
        public virtual string Value => Parameter.ListText;
        public bool Enabled => !Parameter.ReadOnly;
        public string EndIcon => Parameter.Locked ? "ic_inactive" : null;
        public string ErrorText => Parameter.ErrorText;

        protected ParamViewModelBase(ConfigurationHandler configurationHandler, ILocalizer localizer, ParameterBaseControl parameter)
            : base(configurationHandler, localizer, parameter)
        {
        }

        public abstract void Clicked();

        /// <summary>
        /// Gives the parameter the user's value; when it takes it, runs the item's own handlers and
        /// writes it to the device.
        /// </summary>
        protected async void Apply(Func<bool> setValue)
        {
            if (!setValue())
            {
                RaisePropertyChanged(nameof(ErrorText));
                return;
            }

            if (await ConfigurationItem.OnChangedByUser())
            {
                await configurationHandler.WriteParameter(Parameter);
            }
            RaisePropertyChanged(nameof(Value));
        }
    }
}
