/*
 * Holds an editable RGB color for a picker dialog. OnConfigure seeds the three byte channels from
 * a Config and localizes the title, and the Color property rebuilds a color from those channels.
 * The positive button publishes the chosen color and then asks for this view model to be popped,
 * while the negative button only asks for the pop.
 */
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Products.Configuration;
using AlvoRia.ViewModels.ColorPicker;
using System.Drawing;

namespace AlvoRia.ViewModels
{
    public class ColorPickerViewModel : ViewModel<ColorPickerViewModel.Config>
    {
        /// <summary>
        /// Input for OnConfigure; the second constructor copies the name and color from an existing
        /// picker control.
        /// </summary>
        public class Config : SerializableArg
        {
            public string Name { get; set; }
            public Color Color { get; set; }

            public Config()
            {

            }

            public Config(ColorPickerControl colorPickerControl)
            {
                Name = colorPickerControl.Name;
                Color = colorPickerControl.Color;
            }
        }

        private IMessengerHub messengerHub;

        private ILocalizer localizer;


        public Color Color
        {
            // Color.FromArgb with three arguments sets alpha to 255, so an incoming alpha is lost:
            // a value with A=128 assigned through the setter reads back with A=255.
            get
            {
                return Color.FromArgb(Red, Green, Blue);
            }
            set
            {
                // Each channel assignment raises its own change notification plus one for Color,
                // so a single set of Color raises Color three times.
                Red = value.R;
                Green = value.G;
                Blue = value.B;
            }
        }

        private byte red;
        public byte Red
        {
            get { return red; }
            // SetProperty notifies for the channel, and Color is raised as well so that bindings
            // to the combined value refresh when one channel changes.
            set { SetProperty(ref red, value); RaisePropertyChanged(nameof(Color)); }
        }
        private byte green;
        public byte Green
        {
            get { return green; }
            set { SetProperty(ref green, value); RaisePropertyChanged(nameof(Color)); }
        }
        private byte blue;
        public byte Blue
        {
            get  { return blue; }
            set  { SetProperty(ref blue, value); RaisePropertyChanged(nameof(Color));}
        }

       
        public ColorPickerViewModel(IMessengerHub messengerHub, ILocalizer localizer)
        {
            this.messengerHub = messengerHub;
            this.localizer = localizer;
        }
        protected override void OnConfigure(ColorPickerViewModel.Config config)
        {
            Color = config.Color;
            // The config name is a localization key, not display text.
            Title = localizer[config.Name];
        }

        public  void OnPositiveButtonClicked()
        {
            // Both messages are published without awaiting; the color message is published before
            // the pop request.
            messengerHub.PublishAsync(this, new ColorPickedMessage(Color));
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }

        public  void OnNegativeButtonClicked()
        {
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }
    }
}
