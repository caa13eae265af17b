/*
 * Shows a network entry in diagnostics, with an operator name, an optional signal-strength text
 * and two icons. Bind hides the strength text when it is null or empty, and it hides each icon
 * whose name is null or empty.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;

namespace AlvoRia.Droid.ViewHolders
{
    public class DiagnosticsNetworkViewHolder : RecyclerViewViewHolder<DiagnosticsNetworkViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.NetworkItemView;

        public TextView NetworkOperatorName { get; private set; }
        public TextView NetworkASUText { get; private set; }

        public ImageView NetworkIcon { get; private set; }
        public ImageView NetworkSyncIcon { get; private set; }

        public DiagnosticsNetworkViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            NetworkOperatorName = ItemView.FindViewById<TextView>(Resource.Id.NetworkOperatorName);
            NetworkASUText = ItemView.FindViewById<TextView>(Resource.Id.NetworkASUText);
            NetworkIcon = ItemView.FindViewById<ImageView>(Resource.Id.NetworkIcon);
            NetworkSyncIcon = ItemView.FindViewById<ImageView>(Resource.Id.NetworkSyncIcon);
        }

        protected override void Bind()
        {
            NetworkOperatorName.Text = ViewModel.Name;
            // BindTextGoneOnNull sets visibility and sets the text only when the text is present.
            // The next line assigns the text in both cases, so a hidden view also drops any text
            // left from an earlier item.
            NetworkASUText.BindTextGoneOnNull(ViewModel.ASUText);
            NetworkASUText.Text = ViewModel.ASUText;

            NetworkIcon.BindIcon(ViewModel.Icon);
            NetworkSyncIcon.BindIcon(ViewModel.SyncIcon);
        }
    }
}
