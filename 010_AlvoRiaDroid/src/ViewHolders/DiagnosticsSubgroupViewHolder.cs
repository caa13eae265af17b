/*
 * Shows a diagnostics subgroup as an icon, a text and an image button. Bind fills the text and
 * icon, and the constructor wires the button to the item's actions.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceDiagnostics;
using AlvoRia.ViewModels.Controls;
using System;
using AndroidX.AppCompat.Widget;

namespace AlvoRia.Droid.ViewHolders
{
    public class DiagnosticsSubgroupViewHolder : RecyclerViewViewHolder<DiagnosticsSubgroupViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericIconButtonTextItemView;

        public TextView Text { get; private set; }
        public ImageView Image { get; private set; }
        public AppCompatImageButton Button { get; private set; }
        public Action OnClickAction { get; set; }

        public DiagnosticsSubgroupViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            Image = ItemView.FindViewById<ImageView>(Resource.Id.Image);

            Button = ItemView.FindViewById<AppCompatImageButton>(Resource.Id.button);
            
            // Invokes Action and then ActionAsync, each only if set, so an item can supply either
            // one, both, or neither.
            Button.Click += (s, a) => { ViewModel.Action?.Invoke(); ViewModel.ActionAsync?.Invoke(); };
        }

        protected override void Bind()
        {
            Text.Text = ViewModel.TextPrimary;
            Image.BindIcon(ViewModel.Image);
        }
    }
}
