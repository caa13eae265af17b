using Android.Views;
using AlvoRia.ViewModels.DeviceConfiguration.ConfigListElements;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Colour parameter row: the string row plus a swatch of the colour; a tap opens the colour
    /// picker.
    /// </summary>
    public class ConfigColorViewHolder : ConfigStringViewHolder
    {
        public new const int LayoutResourceId = Resource.Layout.ConfigColorItemView;
        private View colorView;

        public ConfigColorViewHolder(ViewGroup parent) : base(parent, LayoutResourceId)
        {
            colorView = ItemView.FindViewById<View>(Resource.Id.ColorView);
        }

        protected override void Bind()
        {
            base.Bind();
            var color = ((ColorPickerParamViewModel)ViewModel).Color;
            colorView.SetBackgroundColor(new Android.Graphics.Color(color.R, color.G, color.B, color.A));
        }
    }
}
