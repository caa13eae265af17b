/*
 * Filters the unit's parameters as the user types. Each text change saves the query through the
 * view model and rebuilds the rows from GetFilteredItems. The recent-search header and its clear
 * button follow the view model's ShowHeader and its header event, and the placeholder is updated
 * with every rebuild or removal. Events are subscribed only between OnResume and OnPause, and
 * OnResume rebuilds the rows to catch up. Tapping a recent search writes it into the query field,
 * which starts the same filtering.
 */
using System;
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
    /// Searches the unit's parameters: the query field, the matching parameters as configuration
    /// rows, or, without a query, the recent searches with the button that clears them. Back
    /// returns to the configuration's current group.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceConfigSearchActivity : AppCompatViewModelActivity<DeviceConfigSearchViewModel>
    {
        private DeviceConfigAdapter adapter;
        private EditText searchQueryEditText;
        private TextView searchHeaderText;
        private Button clearSearchHistoryButton;
        private TextView searchPlaceholderText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_config_search);

            searchQueryEditText = FindViewById<EditText>(Resource.Id.searchQueryTxt);
            searchQueryEditText.Hint = ViewModel.DeviceConfigQueryHintText;
            // Also fires when ViewModel_OnItemClicked sets the text, so a tapped recent search is
            // saved and filtered the same way as typed text.
            searchQueryEditText.TextChanged += (s, a) =>
            {
                ViewModel.TrySaveSearchQuery(searchQueryEditText.Text);
                ShowItems();
            };

            searchHeaderText = FindViewById<TextView>(Resource.Id.searchHeaderText);
            searchHeaderText.Text = ViewModel.DeviceConfigRecentSearchesHeader;
            clearSearchHistoryButton = FindViewById<Button>(Resource.Id.clearSearchHistoryBtn);
            clearSearchHistoryButton.Text = ViewModel.DeviceConfigClearSearchHistoryBtnText;
            clearSearchHistoryButton.Click += (s, a) => ViewModel.ClearSearchHistory();
            searchPlaceholderText = FindViewById<TextView>(Resource.Id.searchPlaceholderText);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // The rows for a null query are only a start; OnResume's ShowItems replaces them with
            // rows for the field's current text.
            adapter = new DeviceConfigAdapter(ViewModel.GetFilteredItems(null));
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            // Set here because the header event is subscribed only from OnResume on.
            ShowHeader(ViewModel.ShowHeader);
            ShowPlaceholder();
            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.OnItemsUpdated += ViewModel_OnItemsUpdated;
            ViewModel.OnItemDeleted += ViewModel_OnItemDeleted;
            ViewModel.OnItemClicked += ViewModel_OnItemClicked;
            ViewModel.OnItemUpdated += ViewModel_OnItemUpdated;
            ViewModel.OnRecentSearchHeaderViewUpdated += ViewModel_OnRecentSearchHeaderViewUpdated;
            // Rebuilds the rows on every resume, because events were not received while paused.
            ShowItems();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnItemsUpdated -= ViewModel_OnItemsUpdated;
            ViewModel.OnItemDeleted -= ViewModel_OnItemDeleted;
            ViewModel.OnItemClicked -= ViewModel_OnItemClicked;
            ViewModel.OnItemUpdated -= ViewModel_OnItemUpdated;
            ViewModel.OnRecentSearchHeaderViewUpdated -= ViewModel_OnRecentSearchHeaderViewUpdated;
        }

        public override void OnBackPressed()
        {
            // Unlike the other configuration screens this one calls base, so the default back
            // handling closes the screen after fetching of the current group has been resumed.
            ViewModel.ResumeFetchingCurrentConfigGrp();
            base.OnBackPressed();
        }

        private void ViewModel_OnItemsUpdated(object sender, EventArgs e)
        {
            RunOnUiThread(ShowItems);
        }

        private void ViewModel_OnItemDeleted(object sender, int position)
        {
            RunOnUiThread(() =>
            {
                adapter.NotifyItemRemoved(position);
                // Checked again because the removal may have left no rows.
                ShowPlaceholder();
            });
        }

        /// <summary>
        /// A recent search was tapped: it becomes the query.
        /// </summary>
        private void ViewModel_OnItemClicked(object sender, string query)
        {
            // Setting Text fires TextChanged, which saves the query and filters again, so nothing
            // more is needed here.
            RunOnUiThread(() => searchQueryEditText.Text = query);
        }

        private void ViewModel_OnItemUpdated(object sender, DeviceConfigSearchViewModel.ItemUpdatedEventArgs e)
        {
            RunOnUiThread(() => adapter.NotifyItemChanged(e.Position));
        }

        private void ViewModel_OnRecentSearchHeaderViewUpdated(object sender, bool show)
        {
            RunOnUiThread(() => ShowHeader(show));
        }

        /// <summary>
        /// Runs on every text change, so each character typed rebuilds the full list; e.g. typing
        /// two characters filters twice.
        /// </summary>
        private void ShowItems()
        {
            // Each query makes a new list of rows.
            adapter.items = ViewModel.GetFilteredItems(searchQueryEditText.Text);
            adapter.NotifyDataSetChanged();
            ShowPlaceholder();
        }

        private void ShowHeader(bool show)
        {
            // Gone, so the header and the button take no space while hidden.
            var visibility = show ? ViewStates.Visible : ViewStates.Gone;
            searchHeaderText.Visibility = visibility;
            clearSearchHistoryButton.Visibility = visibility;
        }

        private void ShowPlaceholder()
        {
            // ShowPlaceholder is true while there are rows to show, and the text is shown only
            // when there are none.
            searchPlaceholderText.Visibility = ViewModel.ShowPlaceholder ? ViewStates.Gone : ViewStates.Visible;
            // The placeholder text depends on the current query, so it is recomputed with each
            // rebuild.
            searchPlaceholderText.Text = ViewModel.GetSearchPlaceHolderText(searchQueryEditText.Text);
        }
    }
}
