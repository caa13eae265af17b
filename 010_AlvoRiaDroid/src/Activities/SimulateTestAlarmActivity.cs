/*
 * Drives the test alarm screen from its view model: the calling interface button, the list of
 * alarms, the DTMF monitor text and the abort button. Values are read once in OnCreate and then
 * refreshed only for the DtmfMonitorText and CallingInterface notifications. The alarm list
 * adapter is built once from AlarmItems and is not told about later changes here.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// Test alarms: the calling interface with its select button, one row per alarm to simulate,
    /// the DTMF monitor and the abort button.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class SimulateTestAlarmActivity : AppCompatViewModelActivity<SimulateTestAlarmViewModel>
    {
        private SimulateAlarmAdapter adapter;
        private Button selectInterfaceButton;
        private TextView dtmfMonitorText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_simulate_alarm);

            selectInterfaceButton = FindViewById<Button>(Resource.Id.selectInterfaceBtn);
            // Visibility is decided once here, so a later change of CanSelectCallingInterface does
            // not show or hide the button.
            selectInterfaceButton.Visibility = ViewModel.CanSelectCallingInterface ? ViewStates.Visible : ViewStates.Gone;
            selectInterfaceButton.Click += (s, a) => ViewModel.SelectCallingInterfaceButtonClicked();

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            adapter = new SimulateAlarmAdapter(ViewModel.AlarmItems);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            dtmfMonitorText = FindViewById<TextView>(Resource.Id.dtmfMonitorText);
            var abortButton = FindViewById<Button>(Resource.Id.abortBtn);
            // The lambda is async, so the click handler returns while AbortButtonClicked is still
            // being awaited.
            abortButton.Click += async (s, a) => await ViewModel.AbortButtonClicked();

            // The interface label is drawn once here and again whenever CallingInterface is
            // reported as changed.
            ShowCallingInterface();
            dtmfMonitorText.Text = ViewModel.DtmfMonitorText;
            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            // Other property names are ignored, so any new bound property needs its own case.
            switch (propertyName)
            {
                case nameof(SimulateTestAlarmViewModel.DtmfMonitorText):
                    dtmfMonitorText.Text = ViewModel.DtmfMonitorText;
                    break;

                case nameof(SimulateTestAlarmViewModel.CallingInterface):
                    ShowCallingInterface();
                    break;
            }
        }

        /// <summary>
        /// Joins the button text, a colon and the current interface label: a text A and a label B
        /// give "A: B". A null label leaves "A: ", since string concatenation treats null as empty.
        /// </summary>
        private void ShowCallingInterface()
        {
            selectInterfaceButton.Text = ViewModel.SelectInterfaceButtonText + ": " + ViewModel.CallingInterfaceLabel;
        }
    }
}
