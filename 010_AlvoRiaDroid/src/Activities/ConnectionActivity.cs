/*
 * Shows connection progress as two status texts, plus a password field and enter button that are
 * visible only while the view model's PendingLogin is true. The starting state is copied into the
 * views in OnCreate, and later changes to Text1, Text2 and PendingLogin arrive on the UI thread
 * through the base class's property-change forwarding. Typed text flows into the view model's
 * Password on each change, and the button calls its login handler.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// Connecting to a unit: the view model's two status texts, and the unit's password with an
    /// enter button while the unit asks for one.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class ConnectionActivity : AppCompatViewModelActivity<ConnectionViewModel>
    {
        private TextView text1;
        private TextView text2;
        private EditText passwordEditText;
        private Button enterButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_connection);

            text1 = FindViewById<TextView>(Resource.Id.connectionText1);
            text2 = FindViewById<TextView>(Resource.Id.connectionText2);
            passwordEditText = FindViewById<EditText>(Resource.Id.connectionPasswordTxt);
            // Each keystroke copies the whole field into Password, so the view model holds the
            // current text whenever the button is pressed.
            passwordEditText.TextChanged += (s, a) => ViewModel.Password = passwordEditText.Text;
            enterButton = FindViewById<Button>(Resource.Id.connectionEnterBtn);
            // Read only once; changes to EnterButtonText are not handled below.
            enterButton.Text = ViewModel.EnterButtonText;
            enterButton.Click += (s, a) => ViewModel.OnLoginButtonClicked();

            text1.Text = ViewModel.Text1;
            text2.Text = ViewModel.Text2;
            // Sets the password views' visibility here because PendingLogin changes raised before
            // OnStart are not forwarded.
            ShowPasswordViews();
            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        /// <summary>
        /// Shown again after the unit's screen, the view model arms disconnecting again.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, including the first one right after OnCreate.
            ViewModel.ResetConnectionState();
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ConnectionViewModel.Text1):
                    text1.Text = ViewModel.Text1;
                    break;

                case nameof(ConnectionViewModel.Text2):
                    text2.Text = ViewModel.Text2;
                    break;

                case nameof(ConnectionViewModel.PendingLogin):
                    ShowPasswordViews();
                    break;
            }
        }

        private void ShowPasswordViews()
        {
            // Gone rather than Invisible, so the hidden field and button take no layout space.
            var visibility = ViewModel.PendingLogin ? ViewStates.Visible : ViewStates.Gone;
            passwordEditText.Visibility = visibility;
            enterButton.Visibility = visibility;
        }
    }
}
