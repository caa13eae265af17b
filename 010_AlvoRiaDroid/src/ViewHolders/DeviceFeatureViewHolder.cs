/*
 * Shows a device feature as a card with a main image, a primary and a secondary text, four corner
 * tag icons and a background image. The constructor finds the views, wires the card click and
 * gives the background image a position taken from a cycle shared by every instance. Bind fills
 * the images and texts from the item, and it hides any image whose name is null or empty.
 */
using Android.Views;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.ViewHolders
{
    public class DeviceFeatureViewHolder : RecyclerViewViewHolder<DeviceFeatureItemViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.DeviceFeatureItemView;
        
        public AndroidX.CardView.Widget.CardView CardView { get; private set; }
        public Android.Widget.TextView PrimaryText { get; private set; }
        public Android.Widget.TextView SubText { get; private set; }
        public Android.Widget.ImageView Image { get; private set; }
        public Android.Widget.ImageView TopLeftTagView { get; private set; }
        public Android.Widget.ImageView TopRightTagView { get; private set; }
        public Android.Widget.ImageView BottomLeftTagView { get; private set; }
        public Android.Widget.ImageView BottomRightTagView { get; private set; }
        public Android.Widget.ImageView BackgroundImage { get; private set; }

        /// <summary>
        /// Advanced once per holder, in the constructor, to choose where the background image sits.
        /// </summary>
        private static GravityFlags gravity;

        public DeviceFeatureViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            CardView = ItemView.FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.CardView);

            PrimaryText = ItemView.FindViewById<Android.Widget.TextView>(Resource.Id.PrimaryText);
            SubText = ItemView.FindViewById<Android.Widget.TextView>(Resource.Id.SubText);
            Image = ItemView.FindViewById<Android.Widget.ImageView>(Resource.Id.Image);
            BackgroundImage = ItemView.FindViewById<Android.Widget.ImageView>(Resource.Id.BackgroundImage);

            TopLeftTagView = ItemView.FindViewById<Android.Widget.ImageView>(Resource.Id.TopLeftTagView);
            TopRightTagView = ItemView.FindViewById<Android.Widget.ImageView>(Resource.Id.TopRightTagView);
            BottomLeftTagView = ItemView.FindViewById<Android.Widget.ImageView>(Resource.Id.BottomLeftTagView);
            BottomRightTagView = ItemView.FindViewById<Android.Widget.ImageView>(Resource.Id.BottomRightTagView);
            // Both null checks mean a click before any item is bound, or on an item without an
            // OnClick handler, does nothing.
            CardView.Click += (sender, e) => ViewModel?.OnClick?.Invoke(ViewModel);
            // The static field starts at 0, which matches no case in GetNextGravity, so the first
            // holder gets Center and later holders get Left|Top, Right|Top, Left|Bottom,
            // Right|Bottom and then Center again. This runs in the constructor rather than in
            // Bind, so a holder keeps its position through every rebind. The cast on the next line
            // needs BackgroundImage's parent to be a CoordinatorLayout.
            gravity = GetNextGravity(gravity);
            ((AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.LayoutParams)BackgroundImage.LayoutParameters).Gravity = (int)gravity;
        }


        /// <summary>
        /// Returns the position after the given one in a cycle of five. Any value outside the
        /// cycle, including 0, maps to Center. The parameter hides the static field of the same
        /// name.
        /// </summary>
        private GravityFlags GetNextGravity(GravityFlags gravity)
        {
            return gravity switch
            {
                GravityFlags.Center => GravityFlags.Left | GravityFlags.Top,
                GravityFlags.Left | GravityFlags.Top  => GravityFlags.Right | GravityFlags.Top,
                GravityFlags.Right | GravityFlags.Top  => GravityFlags.Left | GravityFlags.Bottom,
                GravityFlags.Left | GravityFlags.Bottom => GravityFlags.Right | GravityFlags.Bottom,
                _ => GravityFlags.Center
            };
        }

        protected override void Bind()
        {
            // BindIcon hides each image whose name is null or empty, so a tag left over from an
            // earlier item on a reused holder disappears.
            Image.BindIcon(ViewModel.Image);
            TopLeftTagView.BindIcon(ViewModel.TopLeftIcon);
            TopRightTagView.BindIcon(ViewModel.TopRightIcon);
            BottomLeftTagView.BindIcon(ViewModel.BottomLeftIcon);
            BottomRightTagView.BindIcon(ViewModel.BottomRightIcon);
            PrimaryText.Text = ViewModel.PrimaryText;
            SubText.Text = ViewModel.SubText;
        }
    }
}
