/*
 * Runs the floor-learning screen. The start button calls ExecuteStart and back calls
 * ExecuteCancel. The view model's property invalidations, delivered through
 * OnViewModelPropertyInvalidatedInMainThread, set the floor number, the feedback text, and the
 * visibility and opacity of the button and floor labels. OnCreate feeds the same three property
 * names into that method once, so the views reflect the current state before any change arrives.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AlvoRia.ViewModels;
using static AlvoRia.Droid.Extensions.Activity.Toolbar.InitializeToolbarExtension;

namespace AlvoRia.Droid.Activities
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode = SoftInput.AdjustPan
    )]
    public class DevicePositionLearningActivity : AppCompatViewModelActivity<DevicePositionLearningViewModel>
    {
        private Button startButton;
        private TextView floorNumberTextView;
        private TextView userFeedbackTextView;
        private TextView currentFloorInfoTextView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_dpl);

            userFeedbackTextView = FindViewById<TextView>(Resource.Id.dplView_userfeedback);
            floorNumberTextView = FindViewById<TextView>(Resource.Id.dplView_currentFloorNumber);
            currentFloorInfoTextView = FindViewById<TextView>(Resource.Id.dplView_currentFloorInfo);

            startButton = FindViewById<Button>(Resource.Id.btn_start);

            // Set once here; none of the property cases below rewrite this label.
            currentFloorInfoTextView.Text = ViewModel.CurrentFloorText;
            // The view model may have entered learn mode already while it was built (a unit that
            // answers at once), so the screen starts from its current state.
            OnViewModelPropertyInvalidatedInMainThread(nameof(ViewModel.Floor));
            OnViewModelPropertyInvalidatedInMainThread(nameof(ViewModel.State));
            OnViewModelPropertyInvalidatedInMainThread(nameof(ViewModel.UserFeedbackInfo));

            startButton.Click += (s, a) =>
            {
                ViewModel.ExecuteStart();
            };
            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        public override void OnBackPressed()
        {
            // The base call does the normal back navigation, and ExecuteCancel then tells the view
            // model to stop learning.
            base.OnBackPressed();
            ViewModel.ExecuteCancel();
        }

        /// <summary>
        /// Property names other than the three handled here are ignored.
        /// </summary>
        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(DevicePositionLearningViewModel.Floor):
                    this.floorNumberTextView.Text = ViewModel.Floor.ToString();
                    break;

                case nameof(DevicePositionLearningViewModel.State):
                    // Only ready shows and enables the start button. floorwitherror and scan show
                    // the floor labels at full opacity, and every other listed state dims them to
                    // 0.1. A state missing from this switch leaves the views unchanged.
                    switch (ViewModel.State)
                    {
                        // whole and floor share one branch. move and idle set exactly the same
                        // values in branches of their own.
                        case DevicePositionLearningViewModel.LearnState.whole:
                        case DevicePositionLearningViewModel.LearnState.floor:
                            startButton.Enabled = false;
                            startButton.Visibility = ViewStates.Invisible;
                            currentFloorInfoTextView.Alpha = 0.1f;
                            floorNumberTextView.Alpha = 0.1f;
                            break;

                        case DevicePositionLearningViewModel.LearnState.move:
                            startButton.Enabled = false;
                            startButton.Visibility = ViewStates.Invisible;
                            currentFloorInfoTextView.Alpha = 0.1f;
                            floorNumberTextView.Alpha = 0.1f;
                            break;

                        case DevicePositionLearningViewModel.LearnState.floorwitherror:
                            startButton.Enabled = false;
                            startButton.Visibility = ViewStates.Invisible;
                            currentFloorInfoTextView.Alpha = 1f;
                            floorNumberTextView.Alpha = 1f;
                            break;

                        case DevicePositionLearningViewModel.LearnState.ready:
                            startButton.Enabled = true;
                            startButton.Visibility = ViewStates.Visible;
                            currentFloorInfoTextView.Alpha = 0.1f;
                            floorNumberTextView.Alpha = 0.1f;
                            break;

                        case DevicePositionLearningViewModel.LearnState.scan:
                            startButton.Enabled = false;
                            startButton.Visibility = ViewStates.Invisible;
                            currentFloorInfoTextView.Alpha = 1f;
                            floorNumberTextView.Alpha = 1f;
                            break;

                        case DevicePositionLearningViewModel.LearnState.idle:
                            startButton.Enabled = false;
                            startButton.Visibility = ViewStates.Invisible;
                            currentFloorInfoTextView.Alpha = 0.1f;
                            floorNumberTextView.Alpha = 0.1f;
                            break;
                    }

                    break;

                case nameof(DevicePositionLearningViewModel.UserFeedbackInfo):
                    userFeedbackTextView.Text = ViewModel.UserFeedbackInfo;
                    break;
            }
        }
    }
}
