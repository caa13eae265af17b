/*
 * Shows one device found by a scan as a card with its product name, firmware text, serial, status
 * texts, icons and four chip buttons. Each button, and a tap on the main layout, passes the item
 * to the matching callback on the item. Bind fills every view on each call, including ones that
 * are hidden, and applies the item's IsDisabled flag to the buttons, the layout's clickability and
 * the alpha of every leaf view.
 */
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.ConstraintLayout.Widget;
using Google.Android.Material.Chip;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.Scan;

namespace AlvoRia.Droid.ViewHolders
{
    public class ScanDeviceViewHolder: RecyclerViewViewHolder<ScanDeviceViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.ScanDeviceItemView;
        public TextView ProductName { get; private set; }
        public TextView Serial { get; private set; }
        public TextView Fw { get; private set; }
        public TextView Info { get; private set; }
        public TextView ErrorInfo { get; private set; }
        public ImageView Icon { get; private set; }
        public ImageView IconTag { get; private set; }
        public ImageView TagImage { get; private set; }
        public CardView Background { get; private set; }
        public Chip DownloadPendingConfigurationButton { get; private set; }
        public Chip ConnectButton { get; private set; }
        public Chip ManualButton { get; private set; }
        public Chip UpdateFirmwareButton { get; private set; }
        public ConstraintLayout MainConstraintLayout { get; private set; }

        public ScanDeviceViewHolder(ViewGroup parent)
            : base(parent.InflateView(LayoutResourceId))
        {
            ProductName = ItemView.FindViewById<TextView>(Resource.Id.ProductName);
            Fw = ItemView.FindViewById<TextView>(Resource.Id.SubTitle);
            Serial = ItemView.FindViewById<TextView>(Resource.Id.SerialValue);
            Info = ItemView.FindViewById<TextView>(Resource.Id.Info);
            ErrorInfo = ItemView.FindViewById<TextView>(Resource.Id.ErrorInfo);
            Background = ItemView.FindViewById<CardView>(Resource.Id.Background);
            Icon = ItemView.FindViewById<ImageView>(Resource.Id.Icon);
            IconTag = ItemView.FindViewById<ImageView>(Resource.Id.SeenBefore);
            TagImage = ItemView.FindViewById<ImageView>(Resource.Id.Tag);
            DownloadPendingConfigurationButton = ItemView.FindViewById<Chip>(Resource.Id.RefreshButton);
            ManualButton = ItemView.FindViewById<Chip>(Resource.Id.DocsButton);
            ConnectButton = ItemView.FindViewById<Chip>(Resource.Id.ConnectButton);
            UpdateFirmwareButton = ItemView.FindViewById<Chip>(Resource.Id.FirmButton);
            MainConstraintLayout = ItemView.FindViewById<ConstraintLayout>(Resource.Id.Container);
            
            // The connect button and a tap on the main layout both invoke OnConnectButtonClick, so
            // tapping the row acts like pressing Connect.
            ConnectButton.Click += (sender, e) =>
            {
                ViewModel?.OnConnectButtonClick.Invoke(ViewModel);
            };
            
            DownloadPendingConfigurationButton.Click += (sender, e) =>
            {
                ViewModel?.OnDownloadPendingConfigurationClick.Invoke(ViewModel);
            };

            ManualButton.Click += (sender, e) =>
            {
                ViewModel?.OnManualClick.Invoke(ViewModel);
            };

            UpdateFirmwareButton.Click += (sender, e) =>
            {
                ViewModel?.OnUpateFirmwareClick.Invoke(ViewModel);
            };

            MainConstraintLayout.Click += (sender, e) => 
            {
                ViewModel?.OnConnectButtonClick.Invoke(ViewModel);
            };

        }
        
        protected override void Bind()
        {
            ConnectButton.Text = ViewModel.BtnConnectText;
            DownloadPendingConfigurationButton.Text = ViewModel.BtnRefreshText;
            ManualButton.Text = ViewModel.BtnDocsText;
            UpdateFirmwareButton.Text = ViewModel.BtnFirmwareUpdateText;
            // Each space becomes a line break, so a name like "Model A 2" takes three lines.
            ProductName.Text = ViewModel.ProductName.Contains(" ") ? ViewModel.ProductName.Replace(" ", "\n") : ViewModel.ProductName;
            Fw.Text = ViewModel.VersionText;
            Serial.Text = ViewModel.SerialNumber;
            TagImage.BindIcon(ViewModel.SyncIcon);
            // Info and ErrorInfo get their text even when hidden, so toggling visibility later
            // shows current text.
            Info.Visibility = ViewModel.IsDescriptionVisible ? ViewStates.Visible : ViewStates.Gone;
            Info.Text = ViewModel.Description;
            ErrorInfo.Visibility = ViewModel.IsErrorTextVisible ? ViewStates.Visible : ViewStates.Gone;
            ErrorInfo.Text = ViewModel.ErrorText;
            Icon.BindIcon(ViewModel.Icon);
            // The pending-configuration tag is shown only when the item has a pending
            // configuration.
            IconTag.Visibility = ViewModel.HasPendingConfiguration ? ViewStates.Visible : ViewStates.Gone;
            // When disabled, the layout draws at alpha 0.5 and stops taking taps, so the row-tap
            // path to OnConnectButtonClick no longer fires.
            MainConstraintLayout.BindBackgroundEnabled(true, !ViewModel.IsDisabled);
            ConnectButton.Enabled = !ViewModel.IsDisabled;
            DownloadPendingConfigurationButton.Enabled = !ViewModel.IsDisabled;
            ManualButton.Enabled = !ViewModel.IsDisabled;
            // The firmware chip's visibility follows ShowFirmwareBtn, while its enabled state
            // follows IsDisabled like the other chips.
            UpdateFirmwareButton.Visibility = ViewModel.ShowFirmwareBtn ? ViewStates.Visible : ViewStates.Gone;
            UpdateFirmwareButton.Enabled = !ViewModel.IsDisabled;
            // The leaf views inside MainConstraintLayout also drop to 0.5 here. On top of the
            // layout's own 0.5, they render at 0.25 when disabled.
            this.BindAllChildrenEnabled(!ViewModel.IsDisabled);
        }
    }
}
