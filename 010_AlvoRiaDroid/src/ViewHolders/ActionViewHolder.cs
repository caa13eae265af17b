/*
 * Shows one navigation bar action as a button in a RecyclerView row. The constructor inflates the
 * layout and wires the click once, and Bind copies the item's text onto the button.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.NavigationBar;

namespace AlvoRia.Droid.ViewHolders
{
    public class ActionViewHolder : RecyclerViewViewHolder<NavigationBarItemViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericActionItemView;

        public Button Button { get; private set; }

        public ActionViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Button = ItemView.FindViewById<Button>(Resource.Id.button);
            
            // ViewModel is read at click time, so a recycled holder passes whichever item it is
            // bound to then, and the item hands itself to its own OnClick.
            Button.Click += (s, a) => ViewModel.OnClick(ViewModel);
        }

        protected override void Bind()
        {
            Button.Text = ViewModel.Text;
        }
    }
}
