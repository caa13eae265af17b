/*
 * Presents an input item as a read-only on/off indicator with an image and a localized label.
 * Image and Value are read from the item on every get, and the constructor's subscription turns
 * any change on the item into a PropertyChanged for Value. Dispose removes that subscription.
 */
using ValviMex.Localization;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;
using System;
using System.ComponentModel;

namespace AlvoRia.ViewModels.DeviceDiagnostics
{
    public class DiagnosticsBoolIndicatorViewModel : IDiagnosticsItemViewModel, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private readonly InputItem inputItem;
        private readonly ILocalizer localizer;

        #endregion Fields

        #region Properties
        public string Image => inputItem.Image;

        public string Text => localizer[inputItem.Name];

        /// <summary>
        /// No cached copy: a binding sees the item's current value each time it reads.
        /// </summary>
        public bool Value => inputItem.Value;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Properties

        #region Constructors

        public DiagnosticsBoolIndicatorViewModel()
        {
        }

        public DiagnosticsBoolIndicatorViewModel(InputItem inputItem, ILocalizer localizer)
        {
            this.inputItem = inputItem;
            this.localizer = localizer;

            inputItem.PropertyChanged += InputItem_PropertyChanged;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Whatever property of the item changed, only Value is announced, so bindings to Image or
        /// Text are not refreshed by this event.
        /// </summary>
        private void InputItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        #endregion Event Handlers

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Only the first call with disposing true detaches the handler; later calls find the flag
        /// set and return.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    inputItem.PropertyChanged -= InputItem_PropertyChanged;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so Dispose is reached only through an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
