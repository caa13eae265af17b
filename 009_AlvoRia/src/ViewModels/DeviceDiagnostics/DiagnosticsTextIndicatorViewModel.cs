/*
 * Shows a text item as an icon and an unlocalized text line. Both values are read from the item on
 * every get, and the constructor's subscription raises PropertyChanged for Text whenever the item
 * reports any change. Dispose removes that subscription.
 */
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.ViewModels.Controls;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;
using System;
using System.ComponentModel;

namespace AlvoRia.ViewModels.DeviceDiagnostics
{
    public class DiagnosticsTextIndicatorViewModel : IDiagnosticsItemViewModel, IIconTextViewModel, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private readonly TextItem textItem;

        #endregion Fields

        #region Properties

        public string Icon => textItem.Icon;

        /// <summary>
        /// Returned as the item gives it, with no localizer lookup, unlike the other diagnostics
        /// view models.
        /// </summary>
        public string Text => textItem.Name;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties

        #region Constructors

        public DiagnosticsTextIndicatorViewModel()
        {
        }

        public DiagnosticsTextIndicatorViewModel(TextItem textItem)
        {
            this.textItem = textItem;

            textItem.PropertyChanged += InputItem_PropertyChanged;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Any change on the item is announced as Text only; Icon bindings are not refreshed by it.
        /// </summary>
        private void InputItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }

        #endregion Event Handlers

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Only the first call with disposing true detaches from the item; later calls return at
        /// the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    textItem.PropertyChanged -= InputItem_PropertyChanged;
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
