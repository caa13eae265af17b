// Xamarin-style resource ids of this app. The numbers are the ones aapt assigned
// (aapt package -m over Resources/ and Properties/AndroidManifest.xml).
[assembly: global::Android.Runtime.ResourceDesignerAttribute("AlvoRia.Droid.Resource", IsApplication = true)]

namespace AlvoRia.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int abortBtn = 0x7f07008a;
            public const int aboutRecyclerView = 0x7f07005e;
            public const int accountRecyclerView = 0x7f07005f;
            public const int addressTxt = 0x7f07007f;
            public const int area_check_ble__btn = 0x7f070017;
            public const int area_check_ble__notification_text = 0x7f070016;
            public const int area_check_location__btn = 0x7f070019;
            public const int area_check_location__notification_text = 0x7f070018;
            public const int Background = 0x7f070044;
            public const int BackgroundImage = 0x7f070022;
            public const int blueSeekBar = 0x7f070078;
            public const int BookmarkIcon = 0x7f070072;
            public const int BottomLeftTagView = 0x7f070028;
            public const int BottomRightTagView = 0x7f070029;
            public const int btm_navigation = 0x7f070015;
            public const int btn_start = 0x7f070009;
            public const int BtnBack = 0x7f07001a;
            public const int BtnNext = 0x7f07001b;
            public const int button = 0x7f070031;
            public const int CardView = 0x7f070021;
            public const int clearSearchHistoryBtn = 0x7f07007c;
            public const int closeBtn = 0x7f070087;
            public const int ColorView = 0x7f070073;
            public const int companyBtn = 0x7f070081;
            public const int composeSupportEmail = 0x7f070093;
            public const int configDebug = 0x7f070094;
            public const int configDebugText = 0x7f070079;
            public const int configStorageView = 0x7f070005;
            public const int ConnectButton = 0x7f07004e;
            public const int connectionEnterBtn = 0x7f07006c;
            public const int connectionPasswordTxt = 0x7f07006b;
            public const int connectionText1 = 0x7f070069;
            public const int connectionText2 = 0x7f07006a;
            public const int Container = 0x7f070045;
            public const int defaultImageView = 0x7f07003c;
            public const int defaultTextView = 0x7f07003d;
            public const int defaultView = 0x7f070004;
            public const int demoRecyclerView = 0x7f070061;
            public const int description = 0x7f070042;
            public const int descriptionTxt = 0x7f070080;
            public const int deviceConfigView = 0x7f070063;
            public const int deviceFeaturesView = 0x7f07006e;
            public const int deviceInfoView = 0x7f07006d;
            public const int disconnectBtn = 0x7f07006f;
            public const int disconnectedMessage = 0x7f070067;
            public const int disconnectedOkBtn = 0x7f070068;
            public const int DocsButton = 0x7f070050;
            public const int downloadFromCloudBtn = 0x7f070058;
            public const int downloadSoundFilesBtn = 0x7f070086;
            public const int dplView_currentFloorInfo = 0x7f070006;
            public const int dplView_currentFloorNumber = 0x7f070007;
            public const int dplView_userfeedback = 0x7f070008;
            public const int dtmfMonitorText = 0x7f070089;
            public const int EndIcon = 0x7f070071;
            public const int ErrorInfo = 0x7f07004d;
            public const int factoryDefault = 0x7f070090;
            public const int FirmButton = 0x7f070051;
            public const int firmwareInfoText = 0x7f070084;
            public const int forceUpdateBtn = 0x7f070066;
            public const int forceUpdateMessage = 0x7f070065;
            public const int fragments_holder = 0x7f070014;
            public const int greenSeekBar = 0x7f070077;
            public const int headerlistcell_label = 0x7f070035;
            public const int Icon = 0x7f070046;
            public const int Image = 0x7f070023;
            public const int imagebuttonlistcell_details = 0x7f070039;
            public const int imagebuttonlistcell_icon = 0x7f070037;
            public const int imagebuttonlistcell_label = 0x7f070038;
            public const int imageButtonListCellLayout = 0x7f070036;
            public const int indication_cloud_sync = 0x7f07001e;
            public const int indication_network_access = 0x7f07001d;
            public const int Info = 0x7f07004c;
            public const int instructionsText = 0x7f070083;
            public const int ivIcon = 0x7f07003a;
            public const int Key = 0x7f07005a;
            public const int LoginBtn = 0x7f070011;
            public const int LoginDescriptionId = 0x7f07000b;
            public const int LoginEmailTxt = 0x7f07000d;
            public const int LoginEmailView = 0x7f07000c;
            public const int LoginMessageId = 0x7f07000a;
            public const int LoginPasswordTxt = 0x7f07000f;
            public const int LoginPasswordView = 0x7f07000e;
            public const int logoutBtn = 0x7f070060;
            public const int LostPasswordBtn = 0x7f070013;
            public const int menu_indications = 0x7f070057;
            public const int nav_about = 0x7f070056;
            public const int nav_account = 0x7f070055;
            public const int nav_scan = 0x7f070053;
            public const int nav_select_demo_option = 0x7f070054;
            public const int navigationBarView = 0x7f070062;
            public const int negativeBtn = 0x7f070075;
            public const int NetworkASUText = 0x7f070040;
            public const int NetworkIcon = 0x7f07003e;
            public const int NetworkOperatorName = 0x7f07003f;
            public const int NetworkSyncIcon = 0x7f070041;
            public const int OffImage = 0x7f070033;
            public const int phoneNumberTxt = 0x7f07007e;
            public const int positiveBtn = 0x7f070074;
            public const int PrimaryText = 0x7f070024;
            public const int ProductName = 0x7f070049;
            public const int progressBar = 0x7f07001c;
            public const int recordBtn = 0x7f07008c;
            public const int recordingTimeText = 0x7f07008b;
            public const int recyclerView = 0x7f070043;
            public const int redSeekBar = 0x7f070076;
            public const int RefreshButton = 0x7f07004f;
            public const int RegisterBtn = 0x7f070012;
            public const int replaceUnit = 0x7f070091;
            public const int resetPassword = 0x7f070092;
            public const int saveBtn = 0x7f070082;
            public const int saveConfig = 0x7f070059;
            public const int saveEmail = 0x7f070010;
            public const int scanDefaultView = 0x7f07005d;
            public const int scanRecyclerView = 0x7f07005c;
            public const int scanSwipeRefresh = 0x7f070095;
            public const int searchConfig = 0x7f07008f;
            public const int SearchDeleteIcon = 0x7f070020;
            public const int searchHeaderText = 0x7f07007b;
            public const int searchPlaceholderText = 0x7f07007d;
            public const int searchQueryTxt = 0x7f07007a;
            public const int SearchTitle = 0x7f07001f;
            public const int SeenBefore = 0x7f070047;
            public const int selectInterfaceBtn = 0x7f070088;
            public const int SerialValue = 0x7f07004b;
            public const int SoundFileCreationDateTime = 0x7f07002b;
            public const int SoundFileListDeleteButton = 0x7f070030;
            public const int SoundFileListInstallButton = 0x7f07002e;
            public const int SoundFileListPlayButton = 0x7f07002d;
            public const int SoundFileListRenameButton = 0x7f07002f;
            public const int SoundFileNameTitle = 0x7f07002a;
            public const int SoundFileSizeTitle = 0x7f07002c;
            public const int SubText = 0x7f070025;
            public const int SubTitle = 0x7f07004a;
            public const int SwitchMaterial = 0x7f070034;
            public const int SyncIcon = 0x7f070070;
            public const int Tag = 0x7f070048;
            public const int Text = 0x7f070032;
            public const int toolbar = 0x7f070003;
            public const int TopLeftTagView = 0x7f070026;
            public const int TopRightTagView = 0x7f070027;
            public const int tvText = 0x7f07003b;
            public const int updateFirmwareBtn = 0x7f070085;
            public const int Value = 0x7f07005b;
            public const int volumeSeekBar = 0x7f07008e;
            public const int volumeText = 0x7f07008d;
            public const int webUrl = 0x7f070064;
            public const int WhatsNewItem = 0x7f070052;
        }

        public partial class Layout
        {
            public const int activity_bit_mask_picker = 0x7f030029;
            public const int activity_color_picker = 0x7f03002a;
            public const int activity_config_debug = 0x7f03002b;
            public const int activity_config_search = 0x7f03002c;
            public const int activity_config_storage = 0x7f030000;
            public const int activity_connection = 0x7f030023;
            public const int activity_device_config = 0x7f03001f;
            public const int activity_device_features = 0x7f030024;
            public const int activity_disconnected = 0x7f030022;
            public const int activity_dpl = 0x7f030001;
            public const int activity_edit_info = 0x7f03002d;
            public const int activity_firmware_update = 0x7f03002e;
            public const int activity_force_update = 0x7f030021;
            public const int activity_list = 0x7f03002f;
            public const int activity_login = 0x7f030002;
            public const int activity_root = 0x7f030003;
            public const int activity_sanity_check = 0x7f030004;
            public const int activity_simulate_alarm = 0x7f030030;
            public const int activity_sound_files = 0x7f030031;
            public const int activity_volume_control = 0x7f030032;
            public const int activity_web = 0x7f030020;
            public const int activity_wizard = 0x7f030005;
            public const int cloud_sync_indications = 0x7f030006;
            public const int ConfigColorItemView = 0x7f030026;
            public const int ConfigGroupItemView = 0x7f030028;
            public const int ConfigStringItemView = 0x7f030025;
            public const int ConfigSwitchItemView = 0x7f030027;
            public const int DeviceConfigSearchItemView = 0x7f030007;
            public const int DeviceFeatureItemView = 0x7f030008;
            public const int DeviceSoundFileItemView = 0x7f030009;
            public const int fragment_about = 0x7f03001c;
            public const int fragment_account = 0x7f03001d;
            public const int fragment_scan = 0x7f03001b;
            public const int fragment_select_demo_device = 0x7f03001e;
            public const int GenericActionItemView = 0x7f03000a;
            public const int GenericHeaderItemView = 0x7f03000b;
            public const int GenericIconBoolTextItemView = 0x7f03000c;
            public const int GenericIconButtonTextItemView = 0x7f03000d;
            public const int GenericIconTextItemView = 0x7f03000e;
            public const int GenericKeyValueItemView = 0x7f03001a;
            public const int GenericSwitchItemView = 0x7f03000f;
            public const int headerlistcell_view = 0x7f030010;
            public const int imagebuttonlistcell_view = 0x7f030011;
            public const int InfoDialog = 0x7f030012;
            public const int layout_empty_recyclerview = 0x7f030013;
            public const int NetworkItemView = 0x7f030014;
            public const int resolve_dialog = 0x7f030015;
            public const int ScanDeviceItemView = 0x7f030016;
            public const int SimulateAlarmItemView = 0x7f030017;
            public const int stringlistcell_view = 0x7f030018;
            public const int WhatsNewView = 0x7f030019;
        }

        public partial class Menu
        {
            public const int bottom_navigation = 0x7f060000;
            public const int cloud_sync_menu = 0x7f060001;
            public const int menu_config_storage_options = 0x7f060002;
            public const int menu_device_config_options = 0x7f060003;
        }

        public partial class Drawable
        {
            public const int ic_active = 0x7f020000;
            public const int ic_aerial = 0x7f020001;
            public const int ic_alarm = 0x7f020002;
            public const int ic_alert_active = 0x7f020003;
            public const int ic_autorenew_blue = 0x7f020004;
            public const int ic_battery = 0x7f020005;
            public const int ic_battery_ekg = 0x7f020006;
            public const int ic_check_box = 0x7f020007;
            public const int ic_check_box_outline_blank = 0x7f020008;
            public const int ic_collapsed = 0x7f020009;
            public const int ic_configuration = 0x7f02000a;
            public const int ic_done_green = 0x7f02000b;
            public const int ic_expand = 0x7f02000c;
            public const int ic_feature_alarm = 0x7f02000d;
            public const int ic_feature_config = 0x7f02000e;
            public const int ic_feature_diagnostics = 0x7f02000f;
            public const int ic_feature_edit_info = 0x7f020010;
            public const int ic_feature_learning_trip = 0x7f020011;
            public const int ic_feature_wizard = 0x7f020012;
            public const int ic_highlight = 0x7f020013;
            public const int ic_inactive = 0x7f020014;
            public const int ic_input = 0x7f020015;
            public const int ic_interface = 0x7f020016;
            public const int ic_mains = 0x7f020017;
            public const int ic_network_access_24_dp = 0x7f020018;
            public const int ic_no_network_access_24_dp = 0x7f020019;
            public const int ic_off_cross_red = 0x7f02001a;
            public const int ic_output = 0x7f02001b;
            public const int ic_pictogram_bell = 0x7f02001c;
            public const int ic_pictogram_com = 0x7f02001d;
            public const int ic_relay = 0x7f02001e;
            public const int ic_schedule_gray = 0x7f02001f;
            public const int ic_sentiment_very_dissatisfied = 0x7f020020;
            public const int ic_sentiment_very_satisfied = 0x7f020021;
            public const int ic_signal_cellular = 0x7f020022;
            public const int ic_sync_done_24_dp = 0x7f020023;
            public const int ic_sync_failed_24_dp = 0x7f020024;
            public const int ic_sync_not_necessary_24_dp = 0x7f020025;
            public const int ic_sync_possible_24_dp = 0x7f020026;
            public const int ic_voice_station = 0x7f020027;
            public const int ic_warning = 0x7f020028;
            public const int icon = 0x7f020029;
        }

        public partial class String
        {
            public const int app_name = 0x7f050000;
        }

        public partial class Xml
        {
            public const int file_paths = 0x7f040000;
            public const int device_filter = 0x7f040001;
        }
    }
}
