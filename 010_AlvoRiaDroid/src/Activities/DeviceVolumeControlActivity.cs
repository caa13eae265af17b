/*
 * Shows and sets the unit's volume with a seek bar. A SeekBar's progress starts at 0, so every
 * value passes through a SeekBarHelper built from the minimum volume, both when the bar is loaded
 * and when its position is sent back. The volume text is set only once, in OnCreate.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AlvoRia.Droid.Helpers;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The unit's volume as a bar between its minimum and maximum; letting go of the bar sends
    /// the volume to the unit.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceVolumeControlActivity : AppCompatViewModelActivity<DeviceVolumeControlViewModel>
    {
        private SeekBar volumeSeekBar;
        private SeekBarHelper seekBarHelper;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_volume_control);

            FindViewById<TextView>(Resource.Id.volumeText).Text = ViewModel.VolumeText;
            seekBarHelper = new SeekBarHelper(ViewModel.MinVolume);
            volumeSeekBar = FindViewById<SeekBar>(Resource.Id.volumeSeekBar);
            // The maximum and the progress are converted by the same helper, so both share one
            // scale.
            volumeSeekBar.Max = seekBarHelper.ToSeekBarMax(ViewModel.MaxVolume);
            volumeSeekBar.Progress = seekBarHelper.ToSeekBarProgress(ViewModel.Volume);
            // The value is sent only when the finger lifts, so a drag sends one value rather than
            // one per step.
            volumeSeekBar.StopTrackingTouch += (s, a) => ViewModel.SetVolume(seekBarHelper.FromSeekBarProgress(volumeSeekBar.Progress));

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            if (propertyName == nameof(DeviceVolumeControlViewModel.Volume))
            {
                // Setting Progress from code raises no StopTrackingTouch, so a volume reported by
                // the view model is not sent back to the unit.
                volumeSeekBar.Progress = seekBarHelper.ToSeekBarProgress(ViewModel.Volume);
            }
        }
    }
}
