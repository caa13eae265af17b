/*
 * Edits an RGB colour. Three seek bars write their progress into the view model's Red, Green and
 * Blue, and the swatch is repainted whenever the view model reports Color as changed. Bar
 * positions and the first swatch are set in OnCreate, because the base class forwards property
 * changes only from OnStart on. OK, cancel, back and up go to the view model's positive and
 * negative handlers.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using ValviMex.Localization;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// A colour as a swatch and three bars for red, green and blue, with OK (hands the colour
    /// back) and cancel. Back cancels.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class ColorPickerActivity : AppCompatViewModelActivity<ColorPickerViewModel>
    {
        [AlvoRia.Services.App.Inject] public ILocalizer localizer;

        /// <summary>
        /// Kept as a field because ShowColor repaints it on every later Color change.
        /// </summary>
        private View colorView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_color_picker);

            colorView = FindViewById<View>(Resource.Id.ColorView);
            var redSeekBar = FindViewById<SeekBar>(Resource.Id.redSeekBar);
            var greenSeekBar = FindViewById<SeekBar>(Resource.Id.greenSeekBar);
            var blueSeekBar = FindViewById<SeekBar>(Resource.Id.blueSeekBar);
            // A maximum of 255 keeps each bar's progress within a byte, so the (byte) casts in the
            // handlers below cannot wrap.
            redSeekBar.Max = byte.MaxValue;
            greenSeekBar.Max = byte.MaxValue;
            blueSeekBar.Max = byte.MaxValue;
            // Set before the ProgressChanged handlers are attached, so these starting positions
            // are not written back into the view model.
            redSeekBar.Progress = ViewModel.Red;
            greenSeekBar.Progress = ViewModel.Green;
            blueSeekBar.Progress = ViewModel.Blue;
            redSeekBar.ProgressChanged += (s, a) => ViewModel.Red = (byte)a.Progress;
            greenSeekBar.ProgressChanged += (s, a) => ViewModel.Green = (byte)a.Progress;
            blueSeekBar.ProgressChanged += (s, a) => ViewModel.Blue = (byte)a.Progress;

            var positiveButton = FindViewById<Button>(Resource.Id.positiveBtn);
            positiveButton.Text = localizer["OK"];
            positiveButton.Click += (s, a) => ViewModel.OnPositiveButtonClicked();
            var negativeButton = FindViewById<Button>(Resource.Id.negativeBtn);
            negativeButton.Text = localizer["CANCEL"];
            negativeButton.Click += (s, a) => ViewModel.OnNegativeButtonClicked();

            // Paints the starting colour here, because changes raised before OnStart are dropped
            // by the base class.
            ShowColor();
            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            // Only the swatch follows Color; the bars are not repositioned here.
            if (propertyName == nameof(ColorPickerViewModel.Color))
            {
                ShowColor();
            }
        }

        /// <summary>
        /// No base call: back does not finish the activity itself but cancels through the view
        /// model.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.OnNegativeButtonClicked();
        }

        private void ShowColor()
        {
            // Builds the colour from the three channel values, e.g. Red 255, Green 128, Blue 0
            // gives an orange swatch.
            colorView.SetBackgroundColor(new Android.Graphics.Color(ViewModel.Red, ViewModel.Green, ViewModel.Blue));
        }
    }
}
