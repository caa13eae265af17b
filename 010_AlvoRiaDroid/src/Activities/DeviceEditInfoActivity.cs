/*
 * Lets the user edit the unit's phone number, address, description and owner company. Each field
 * is filled from the view model in OnCreate and then writes each edit straight back to it, so the
 * view model holds the screen's values when Save is pressed. The company is picked from a dialog
 * and shown on a button that is refreshed when the view model reports a CurrentCompany change.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using ValviMex.Localization;
using AlvoRia.ViewModels;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The unit's phone number (telephone units only), address, description and owner company,
    /// and the save button that sends them to eConnect.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceEditInfoActivity : AppCompatViewModelActivity<DeviceEditInfoViewModel>
    {
        /// <summary>
        /// OnCreate reads this for hints and labels, so it must be filled before OnCreate runs.
        /// </summary>
        [AlvoRia.Services.App.Inject] public ILocalizer localizer;

        private Button companyButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_edit_info);

            var phoneNumberEditText = FindViewById<EditText>(Resource.Id.phoneNumberTxt);
            // The field is hidden for units that are not telephone units, but it is still filled
            // and still writes back to PhoneNumber.
            phoneNumberEditText.Visibility = ViewModel.IsTelephoneDevice ? ViewStates.Visible : ViewStates.Gone;
            // Text is set before the handler is attached, so loading the initial value does not
            // write it back to the view model.
            phoneNumberEditText.Text = ViewModel.PhoneNumber;
            phoneNumberEditText.TextChanged += (s, a) => ViewModel.PhoneNumber = phoneNumberEditText.Text;

            var addressEditText = FindViewById<EditText>(Resource.Id.addressTxt);
            addressEditText.Hint = localizer["ADDRESS"];
            addressEditText.Text = ViewModel.Address;
            addressEditText.TextChanged += (s, a) => ViewModel.Address = addressEditText.Text;

            var descriptionEditText = FindViewById<EditText>(Resource.Id.descriptionTxt);
            descriptionEditText.Hint = localizer["DESCRIPTION"];
            descriptionEditText.Text = ViewModel.Description;
            descriptionEditText.TextChanged += (s, a) => ViewModel.Description = descriptionEditText.Text;

            companyButton = FindViewById<Button>(Resource.Id.companyBtn);
            // When there is no current company, the button shows no text.
            companyButton.Text = ViewModel.CurrentCompany?.Name;
            companyButton.Click += (s, a) => PickCompany();

            var saveButton = FindViewById<Button>(Resource.Id.saveBtn);
            saveButton.Text = localizer["SAVE"];
            saveButton.Click += (s, a) => ViewModel.SaveButtonClicked();

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            if (propertyName == nameof(DeviceEditInfoViewModel.CurrentCompany))
            {
                companyButton.Text = ViewModel.CurrentCompany?.Name;
            }
        }

        /// <summary>
        /// The dialog lists company names in the order of Companies, so the tapped index picks the
        /// matching entry: tapping the second name gives Which 1 and Companies[1]. The button label
        /// is not set here; it follows from the CurrentCompany notification handled above.
        /// </summary>
        private void PickCompany()
        {
            new AlertDialog.Builder(this)
                .SetTitle(localizer["COMPANY_NAME"])
                .SetItems(ViewModel.Companies.Select(company => company.Name).ToArray(), (s, a) => ViewModel.CurrentCompany = ViewModel.Companies[a.Which])
                .Show();
        }
    }
}
