/*
 * Shows the stored sound files with their buttons, plus a record button and a recording time
 * label. The file list is redrawn on each change of the Items collection while the screen is
 * resumed, and once on every resume to catch up. The record button's text and the time label are
 * set in OnCreate and afterwards change only through the view model's property notifications; the
 * click goes straight to the view model.
 */
using System.Collections.Specialized;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels.DeviceSoundFiles;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The stored sound files with their play, install, rename and delete buttons, and the record
    /// button with the time recorded so far.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceSoundFileActivity : AppCompatViewModelActivity<DeviceSoundFileViewModel>
    {
        private DeviceSoundFileAdapter adapter;
        private TextView recordingTimeText;
        private Button recordButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_sound_files);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            adapter = new DeviceSoundFileAdapter(ViewModel.Items);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            recordingTimeText = FindViewById<TextView>(Resource.Id.recordingTimeText);
            recordingTimeText.Text = ViewModel.RecordingTime;
            recordButton = FindViewById<Button>(Resource.Id.recordBtn);
            recordButton.Text = ViewModel.RecordButtonText;
            // The click does not change the button itself; its new text arrives through the
            // RecordButtonText notification.
            recordButton.Click += (s, a) => ViewModel.RecordButtonClicked();

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Items.CollectionChanged += Items_CollectionChanged;
            // Collection changes made while paused were not heard, so the list is redrawn once
            // here.
            adapter.NotifyDataSetChanged();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.Items.CollectionChanged -= Items_CollectionChanged;
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            // Other property names are ignored, so a newly bound property needs its own case here.
            switch (propertyName)
            {
                case nameof(DeviceSoundFileViewModel.RecordButtonText):
                    recordButton.Text = ViewModel.RecordButtonText;
                    break;

                case nameof(DeviceSoundFileViewModel.RecordingTime):
                    recordingTimeText.Text = ViewModel.RecordingTime;
                    break;
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RunOnUiThread(() => adapter.NotifyDataSetChanged());
        }
    }
}
