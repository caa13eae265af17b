/*
 * Wraps one action item for a diagnostics list: it shows the item's localized name, mirrors the
 * item's Enabled flag, and runs the item's action when asked. The main constructor subscribes to
 * the item's PropertyChanged, so every change on the item refreshes Enabled and raises
 * PropertyChanged for it. Runs share one token source field that each new run replaces. Disposing
 * cancels the current run and removes the subscription; until then the item keeps this view model
 * reachable.
 */
using ValviMex.Localization;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;
using System;
using System.ComponentModel;
using System.Threading;

namespace AlvoRia.ViewModels.DeviceDiagnostics
{
    public class DiagnosticsActionViewModel : IDiagnosticsItemViewModel, IDisposable, INotifyPropertyChanged
    {
        #region Fields

        private readonly ActionItem actionItem;
        private readonly ILocalizer localizer;
        /// <summary>
        /// Token of the most recent run, taken from cancellationTokenSource; ActionPerformed
        /// replaces both together.
        /// </summary>
        private CancellationToken cancellationToken;
        private CancellationTokenSource cancellationTokenSource;

        #endregion Fields

        #region Properties

        public string Text => localizer[actionItem.Name];

        /// <summary>
        /// Set from the item at construction and on every item change; setting it from outside
        /// neither writes back to the item nor raises PropertyChanged.
        /// </summary>
        public bool Enabled { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Leaves actionItem and localizer null; Text and ActionPerformed depend on the other
        /// constructor.
        /// </summary>
        public DiagnosticsActionViewModel()
        {
        }

        public DiagnosticsActionViewModel(ActionItem actionItem, ILocalizer localizer)
        {
            this.actionItem = actionItem;
            this.localizer = localizer;

            Enabled = actionItem.Enabled;

            // Gives the first ActionPerformed call and Dispose a source to cancel before any run
            // has started.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            actionItem.PropertyChanged += ActionItem_PropertyChanged;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Any property of the item, not only Enabled, triggers this refresh and the notification.
        /// </summary>
        private void ActionItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Enabled = actionItem.Enabled;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// A new run cancels the previous one. Each run times out after 5 minutes; cancellation
        /// and a failed send are swallowed.
        /// </summary>
        public async void ActionPerformed()
        {
            try
            {
                // Stops a run still in progress, so at most one run is uncancelled at a time.
                cancellationTokenSource?.Cancel();
                // The timer starts when the source is created, so the limit covers the whole
                // SetAction await.
                cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5));
                cancellationToken = cancellationTokenSource.Token;

                await actionItem.SetAction(cancellationToken);
            }
            catch (Exception)
            {
            }
        }

        #endregion Methods

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// The flag makes a second call do nothing; a call with disposing false only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    actionItem.PropertyChanged -= ActionItem_PropertyChanged;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so callers reach Dispose only through an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
