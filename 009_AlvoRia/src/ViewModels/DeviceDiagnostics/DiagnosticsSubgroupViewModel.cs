/*
 * Adapts a subgroup item into a list entry with an image, two localized text lines and optional
 * sync and async actions. The constructor copies the item's delegates and wraps each only when it
 * is present, so Action or ActionAsync stays null when the item has none. Async runs share one
 * token source that every new call replaces.
 */
using ValviMex.Localization;
using AlvoRia.Models.DeviceDiagnostics.Products.Sl6;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.ViewModels.DeviceDiagnostics
{
    public class DiagnosticsSubgroupViewModel : IDiagnosticsItemViewModel
    {
        #region Fields

        private readonly SubgroupItem subgroupItem;
        private readonly ILocalizer localizer;

        private readonly Action<VoiceStationInfo> innerAction;
        private readonly Func<CancellationToken, Task> innerActionAsync;
        private CancellationTokenSource cancellationTokenSource;

        #endregion Fields

        #region Properties

        public string Image => subgroupItem.Image;

        public string TextPrimary => localizer[subgroupItem.TextPrimary];

        public string TextSecondary => localizer[subgroupItem.TextSecondary];

        /// <summary>
        /// Null when the subgroup item had no Action, so callers check before invoking.
        /// </summary>
        public Action Action { get; set; }

        public Func<Task> ActionAsync { get; set; }

        #endregion Properties

        #region Constructors

        public DiagnosticsSubgroupViewModel(SubgroupItem subgroupItem, ILocalizer localizer)
        {
            this.subgroupItem = subgroupItem;
            this.localizer = localizer;

            innerAction = subgroupItem.Action;
            innerActionAsync = subgroupItem.ActionAsync;

            if (innerAction != null)
            {
                // VsInfo is read from the item at call time, not at construction, so later updates
                // to it are used.
                this.Action = () => innerAction(subgroupItem.VsInfo);
            }
            if (innerActionAsync != null)
            {
                // Each call cancels and disposes the previous source and starts a new one with a
                // five minute limit, so a second call ends the first run's token.
                this.ActionAsync = () =>
                {
                    cancellationTokenSource?.Cancel();
                    cancellationTokenSource?.Dispose();
                    cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5));

                    // The task is handed back unawaited; the caller observes completion and any
                    // exception.
                    return innerActionAsync(cancellationTokenSource.Token);
                };
            }
        }

        #endregion Constructors
    }
}
