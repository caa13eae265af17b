using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Read-only row of a key and its value; the key is hidden when the view model says so.
    /// </summary>
    public class GenericKeyValueReadonlyViewHolder : RecyclerViewViewHolder<KeyValueViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericKeyValueItemView;

        public TextView Key { get; private set; }
        public TextView Value { get; private set; }

        public GenericKeyValueReadonlyViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Key = ItemView.FindViewById<TextView>(Resource.Id.Key);
            Value = ItemView.FindViewById<TextView>(Resource.Id.Value);
        }

        protected override void Bind()
        {
            Key.Visibility = ViewModel.IsKeyVisible ? ViewStates.Visible : ViewStates.Gone;
            Key.Text = ViewModel.Key;
            Value.Text = ViewModel.Value;
        }
    }
}
