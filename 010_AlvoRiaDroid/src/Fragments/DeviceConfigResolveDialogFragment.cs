/*
 * Shows a dialog that lists the configuration items that failed, using DeviceConfigAdapter over
 * the view model's FailedViewModelItems. The positive button resets every value to its default and
 * leaves the dialog open; the negative button closes it. The dialog registers its view model with
 * the host activity. While resumed it listens to the view model's update events and refreshes the
 * failed list. Handlers marshal to the UI thread, where they update single rows or the whole list
 * and recolor the description red or green by the remaining failure count.
 */
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;
using ValviMex.Localization;
using AlvoRia.Droid.Activities;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels.DeviceConfiguration;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using System;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AlvoRia.Droid.Helpers;

namespace AlvoRia.Droid.Fragments
{
    public class DeviceConfigResolveDialogFragment : ViewModelDialogFragment<DeviceConfigResolveViewModel>
    {
        /// <summary>
        /// Extends Java.Lang.Object so that an instance can be handed to Android as a Java show
        /// listener. It keeps the dialog because its buttons can only be reached once it is shown.
        /// </summary>
        class ResolveDialogInterface : Java.Lang.Object, IDialogInterfaceOnShowListener
        {
            readonly AlertDialog alertDialog;
            DeviceConfigResolveViewModel deviceConfigResolveViewModel;

            public ResolveDialogInterface(AlertDialog dialog, DeviceConfigResolveViewModel deviceConfigResolveViewModel)
            {
                alertDialog = dialog;
                this.deviceConfigResolveViewModel = deviceConfigResolveViewModel;
            }

            public void OnShow(IDialogInterface dialog)
            {
                // Attaching Click replaces the button's default handler, so a press runs
                // DefaultAllValues without dismissing the dialog. The empty lambda given to
                // SetPositiveButton exists only so that the button is created.
                Button positiveButton = alertDialog.GetButton((int)DialogButtonType.Positive);
                positiveButton.Click += ResolveDialogInterface_Click;

                Button button = alertDialog.GetButton((int)DialogButtonType.Negative);
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent
                );
                // This adds a 20 px right margin to the close button at wrap-content size, spacing
                // it from the button beside it.
                layoutParams.SetMargins(0, 0, 20, 0);
                button.LayoutParameters = layoutParams;
            }

            private void ResolveDialogInterface_Click(object sender, EventArgs e)
            {
                deviceConfigResolveViewModel.DefaultAllValues();
            }
        }

        /// <summary>
        /// Tag string for placing and finding this fragment in the fragment manager.
        /// </summary>
        public static readonly string TAG = nameof(DeviceConfigResolveDialogFragment);

        private DeviceConfigAdapter configAdapter;
        private TextView description;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            var layoutInflater = Activity.LayoutInflater;
            var customTitle = layoutInflater.Inflate(Resource.Layout.resolve_dialog, null);
            description = customTitle.FindViewById<TextView>(Resource.Id.description);
            var recyclerView = customTitle.FindViewById<DefaultRecyclerView>(Resource.Id.recyclerView);

            // The adapter starts with the list reference the view model holds now;
            // ViewModel_OnItemsUpdated swaps in a new reference later.
            configAdapter = new DeviceConfigAdapter(ViewModel.FailedViewModelItems);
            recyclerView.SetAdapter(configAdapter);
            LinearLayoutManager linearLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(linearLayoutManager);
            DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, linearLayoutManager.Orientation);
            recyclerView.AddItemDecoration(dividerItemDecoration);

            builder.SetView(customTitle);
            // Captured by the close handler before assignment; the null-conditional covers a call
            // before Create returns.
            AlertDialog dialog = null;
            builder.SetPositiveButton(ViewModel.BtnDefaultAllText, (s, e) => { });
            builder.SetNegativeButton(ViewModel.BtnCloseText, (s, e) => { dialog?.Dismiss(); });

            dialog = builder.Create();

            dialog.SetOnShowListener(new ResolveDialogInterface(dialog, ViewModel));
            // Dialog size is 90% × 80% of the screen, and the list gets 80% of the dialog height,
            // which leaves room for the description and buttons. For a 1920 px screen: 1536 px for
            // the dialog, 1229 px for the list.
            var width = Convert.ToInt32(Activity.Resources.DisplayMetrics.WidthPixels * 0.9);
            var height = Convert.ToInt32(Activity.Resources.DisplayMetrics.HeightPixels * 0.8);

            recyclerView.LayoutParameters.Height = Convert.ToInt32(height * 0.8);

            dialog.Window.SetLayout(width, height);

            // Only these two host activities get this view model stored on their own view model.
            // Under any other host the assignment is skipped.
            if (Activity is DeviceConfigActivity deviceConfigActivity)
                deviceConfigActivity.ViewModel.DeviceConfigResolveViewModel = ViewModel;

            if (Activity is ConfigStorageActivity configStorageActivity)
                configStorageActivity.ViewModel.DeviceConfigResolveViewModel = ViewModel;

            return dialog;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Subscribed here and removed in OnPause, so handlers never touch views while paused
            // and are not added twice after repeated resumes.
            ViewModel.OnItemUpdated += ViewModel_OnItemUpdated;
            ViewModel.OnItemsUpdated += ViewModel_OnItemsUpdated;

            // The refresh runs off the UI thread. The adapter is notified back on the UI thread,
            // because RecyclerView changes must happen there.
            Task.Run(async () =>
            {
                await ViewModel.RefreshFailedItems();

                Activity.RunOnUiThread(() =>
                {
                    configAdapter.NotifyDataSetChanged();
                });
            });
        }

        public override void OnPause()
        {
            base.OnPause();

            ViewModel.OnItemUpdated -= ViewModel_OnItemUpdated;
            ViewModel.OnItemsUpdated -= ViewModel_OnItemsUpdated;
        }

        private void ViewModel_OnItemUpdated(object sender, DeviceConfigResolveViewModel.ItemUpdatedEventArgs e)
        {
            // The event may be raised from the background refresh, so view work is posted to the
            // UI thread.
            Activity.RunOnUiThread(() =>
            {
                if (ViewModel.FailedViewModelItems != null)
                {
                    // Red while any item still fails, green once the count reaches zero; for
                    // example, 2 gives red and 0 gives green.
                    description.SetTextColor(e.FailedItemCount > 0 ? Color.Red : Color.Green);
                    description.Text = ViewModel.Description;
                }
                configAdapter.NotifyItemChanged(e.Position);
            });
        }

        private void ViewModel_OnItemsUpdated(object sender, int failedItemsCount)
        {
            Activity.RunOnUiThread(() =>
            {
                if (ViewModel.FailedViewModelItems != null)
                {
                    // The view model may now hold a new list instance, so the adapter is pointed
                    // at it before the full redraw below.
                    configAdapter.items = ViewModel.FailedViewModelItems;
                    description.SetTextColor(failedItemsCount > 0 ? Color.Red : Color.Green);
                    description.Text = ViewModel.Description;
                }
                configAdapter.NotifyDataSetChanged();
            });
        }
    }
}
