/*
 * Login screen. Labels and hints come from the view model's texts. Email and password go to Login
 * on a login button tap or on the keyboard's Done action, and the register, reset-password and
 * save-email controls are relayed to the view model. The view model can push a saved email back
 * through OnEmailUpdated, which is assigned before TrySetUserSavedEmail is called so the callback
 * is in place. Back opens the home screen rather than going to earlier screens.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Google.Android.Material.TextField;
using AlvoRia.Services;

namespace AlvoRia.Droid.Activities
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true,
        Theme = "@style/MyTheme.Space"
    )]
    class LoginActivity : AppCompatViewModelActivity<ViewModels.LoginViewModel>
    {
        TextInputEditText emailEditText;
        Button loginButton;
        Button registerButton;
        Button forgotPasswordButton;
        CheckBox saveEmail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);

            FindViewById<TextView>(Resource.Id.LoginMessageId).Text = ViewModel.LoginText;
            FindViewById<TextView>(Resource.Id.LoginDescriptionId).Text = ViewModel.EnterYourCredentialsText;

            emailEditText = FindViewById<TextInputEditText>(Resource.Id.LoginEmailTxt);
            // The field is filled from EmailCache first and may be overwritten later by
            // OnEmailUpdated.
            emailEditText.Text = ViewModel.EmailCache;
            FindViewById<TextInputLayout>(Resource.Id.LoginEmailView).Hint = ViewModel.EmailLabel;


            var passwordEditText = FindViewById<TextInputEditText>(Resource.Id.LoginPasswordTxt);
            // Done on the password keyboard logs in with the same two values as the login button.
            passwordEditText.EditorAction += (s, a) =>
            {
                if (a.ActionId == ImeAction.Done)
                {
                    ViewModel.Login(emailEditText.Text, passwordEditText.Text);
                }
            };
            FindViewById<TextInputLayout>(Resource.Id.LoginPasswordView).Hint = ViewModel.PasswordLabel;

            loginButton = FindViewById<Button>(Resource.Id.LoginBtn);
            loginButton.Click += (s, a) =>
            {
                ViewModel.Login(emailEditText.Text, passwordEditText.Text);
            };
            loginButton.Text = ViewModel.LoginText;

            registerButton = FindViewById<Button>(Resource.Id.RegisterBtn);
            registerButton.Click += (s, a) =>
            {
                ViewModel.RegisterButtonClicked();
            };
            registerButton.Text = ViewModel.RegisterText;

            forgotPasswordButton = FindViewById<Button>(Resource.Id.LostPasswordBtn);
            forgotPasswordButton.Click += (s, a) =>
            {
                ViewModel.ResetPassword();
            };
            forgotPasswordButton.Text = ViewModel.ForgotPasswordText;

            saveEmail = FindViewById<CheckBox>(Resource.Id.saveEmail);
            saveEmail.Text = ViewModel.SaveEmailText;
            // This handler is attached before OnEmailUpdated is set, so setting Checked in that
            // callback also writes SaveEmail back to the view model.
            saveEmail.CheckedChange += SaveEmail_CheckedChange;

            ViewModel.OnEmailUpdated = (email) => {
                // A null or empty email unchecks the box and clears the field. Any other value
                // checks the box and fills the field.
                var saveEmailChecked = !string.IsNullOrEmpty(email);
                saveEmail.Checked = saveEmailChecked;
                emailEditText.Text = email;
            };

            ViewModel.TrySetUserSavedEmail();
        }

        private void SaveEmail_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ViewModel.SaveEmail = e.IsChecked;
        }

        /// <summary>
        /// No base call, so this activity is not finished. Home is launched on top instead.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent startMain = new Intent(Intent.ActionMain);
            startMain.AddCategory(Intent.CategoryHome);
            startMain.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            StartActivity(startMain);
        }

        [CreateIntent]
        public static new Intent CreateIntent(Context context)
        {
            var intent = new Intent(context, typeof(LoginActivity));
            // NewTask with ClearTask starts login in a fresh task and removes the activities
            // already in it, so back cannot return to earlier screens.
            intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.ClearTop | ActivityFlags.NewTask);
            return intent;
        }
    }
}
