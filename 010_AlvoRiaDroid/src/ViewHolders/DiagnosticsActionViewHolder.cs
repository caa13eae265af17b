/*
 * Shows a diagnostics action as a button row: the constructor wires the click once, and each bind
 * copies the label and enabled state from the view model.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceDiagnostics;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Diagnostics action: a button that performs it, disabled while the action is not available.
    /// </summary>
    public class DiagnosticsActionViewHolder : RecyclerViewViewHolder<DiagnosticsActionViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericActionItemView;

        public Button Button { get; private set; }

        public DiagnosticsActionViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Button = ItemView.FindViewById<Button>(Resource.Id.button);
            Button.Click += (s, a) => ViewModel?.ActionPerformed();
        }

        protected override void Bind()
        {
            Button.Text = ViewModel.Text;
            // Enabled is copied only here, so a change in the view model shows only after the row
            // is bound again.
            Button.Enabled = ViewModel.Enabled;
        }
    }
}
