/*
 * Presents a network item with its icon, name, signal text and sync icon, all read from the item
 * on every get. The constructor subscribes to the item and creates a token source; every change on
 * the item is forwarded as a PropertyChanged for SyncIcon alone. Dispose cancels and frees that
 * source and removes the subscription.
 */
using AlvoRia.Services.DeviceDiagnostics.Items;
using System;
using System.ComponentModel;
using System.Threading;

namespace AlvoRia.ViewModels.DeviceDiagnostics.Items
{
    public class DiagnosticsNetworkViewModel : IDiagnosticsItemViewModel, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly NetworkItem networkItem;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Pass-through getters: there is no cached copy, so a read always reflects the item's
        /// current state.
        /// </summary>
        public string Icon => networkItem.Icon;

        public string Name => networkItem.Name;

        public string ASUText => networkItem.ASUText;

        public string SyncIcon => networkItem.SyncIcon;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties

        #region Constructors

        public DiagnosticsNetworkViewModel()
        {
        }

        public DiagnosticsNetworkViewModel(NetworkItem networkItem)
        {
            this.networkItem = networkItem;
            this.cancellationTokenSource = new CancellationTokenSource();
            networkItem.PropertyChanged += InputItem_PropertyChanged;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Whatever changed on the item, only SyncIcon is announced, so bindings to Icon, Name or
        /// ASUText are not refreshed by this event.
        /// </summary>
        private void InputItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SyncIcon)));
        }

        #endregion Event Handlers

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing after the first one that ran.
            if (!disposedValue)
            {
                if (disposing)
                {
                    cancellationTokenSource?.Cancel();
                    cancellationTokenSource?.Dispose();
                    networkItem.PropertyChanged -= InputItem_PropertyChanged;
                }

                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
