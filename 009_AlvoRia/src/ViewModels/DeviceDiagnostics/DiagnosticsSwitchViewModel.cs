/*
 * Binds a switch to an output item in both directions. The constructor copies the item's value
 * into a local field and subscribes to the item; item changes overwrite the field and raise
 * PropertyChanged for Value. Setting Value to a different value stores it and starts SetValue,
 * which writes to the device and, on any failure other than cancellation, restores the item's
 * value and notifies the view. One token source created in the constructor serves all writes, and
 * Dispose cancels it and removes the subscription.
 */
using ValviMex.Localization;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.ViewModels.Controls;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;
using System;
using System.ComponentModel;
using System.Threading;

namespace AlvoRia.ViewModels.DeviceDiagnostics
{
    public class DiagnosticsSwitchViewModel : IDiagnosticsItemViewModel, ISwitchViewModel, IDisposable, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// View state that can run ahead of the device while a write is in flight.
        /// </summary>
        private bool value;
        private readonly ILocalizer localizer;
        private readonly OutputItem outputItem;
        private CancellationToken cancellationToken;
        private CancellationTokenSource cancellationTokenSource;

        #endregion Fields

        #region Properties

        public string Icon => outputItem.Image;

        public string Text => localizer[outputItem.Name];

        public bool Value
        {
            get => value;
            set
            {
                // Setting the same value again sends nothing to the device.
                if (this.value != value)
                {
                    this.value = value;
                    // SetValue is async void, so the setter returns before the device write
                    // completes.
                    SetValue(value);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties

        #region Constructors

        public DiagnosticsSwitchViewModel(OutputItem outputItem, ILocalizer localizer)
        {
            this.outputItem = outputItem;
            this.localizer = localizer;

            // Never replaced, so cancelling it in Dispose stops every pending write at once.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            // Assigns the field, not the property, so construction sends no write to the device.
            this.value = outputItem.Value;
            outputItem.PropertyChanged += OutputItem_PropertyChanged;
        }

        #endregion Constructors

        #region Event Handlers

        private void OutputItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Writes the field directly so a device update is not sent back to the device as a new
            // write.
            value = outputItem.Value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Public and unguarded: a direct call writes even when the value equals the cached one,
        /// and it does not update the cached field.
        /// </summary>
        public async void SetValue(bool value)
        {
            try
            {
                await outputItem.SetOutput(value, cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // The write did not reach the device, so the view shows the device state again.
                this.value = outputItem.Value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        #endregion Methods

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// The first call with disposing true cancels pending writes, frees the source and
        /// detaches; later calls return at the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    outputItem.PropertyChanged -= OutputItem_PropertyChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
