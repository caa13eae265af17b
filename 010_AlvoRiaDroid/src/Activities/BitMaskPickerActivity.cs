/*
 * Shows the picker view model's Items in a vertical list and sends OK, cancel, back and the
 * toolbar's up button to the view model's positive and negative handlers. Everything is wired once
 * in OnCreate, after the base class has resolved and prepared the view model and filled localizer.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ValviMex.Localization;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels.BitMaskPicker;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// A bit mask as one switch a bit, with OK (hands the mask back) and cancel. Back cancels.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class BitMaskPickerActivity : AppCompatViewModelActivity<BitMaskPickerViewModel>
    {
        /// <summary>
        /// Filled by the Inject call in the base OnCreate, so it is set before this OnCreate reads
        /// it.
        /// </summary>
        [AlvoRia.Services.App.Inject] public ILocalizer localizer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_bit_mask_picker);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // The adapter gets ViewModel.Items once; this activity does not listen for later
            // changes to that list.
            recyclerView.SetAdapter(new BitMaskPickerAdapter(ViewModel.Items));
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            var positiveButton = FindViewById<Button>(Resource.Id.positiveBtn);
            positiveButton.Text = localizer["OK"];
            positiveButton.Click += (s, a) => ViewModel.OnPositiveButtonClicked();
            var negativeButton = FindViewById<Button>(Resource.Id.negativeBtn);
            negativeButton.Text = localizer["CANCEL"];
            negativeButton.Click += (s, a) => ViewModel.OnNegativeButtonClicked();

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        /// <summary>
        /// Base is not called, so back never finishes the activity directly but cancels through the
        /// view model; the base class sends the up button here too.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.OnNegativeButtonClicked();
        }
    }
}
