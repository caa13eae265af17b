/*
 * Runs the diagnostics screen for a device over a serial command link. It builds a list of
 * diagnostic items, keeps them current by polling the device, and switches that list between a
 * main-unit view, a single-voice-station view and a view of available mobile networks. StartAsync
 * reads two input types through config mode, starts keep-alive, logs into test mode, lists voice
 * stations and then starts the main status poll. Each background loop runs under its own
 * CancellationTokenSource, and the main-unit and voice-station polls share one SemaphoreSlim so
 * their requests don't overlap. When the link reports IsPhony, several paths use delays and canned
 * or random data in place of device traffic.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Exceptions;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Messages;
using AlvoRia.Models.DeviceDiagnostics;
using AlvoRia.Models.DeviceDiagnostics.Products.Sl6;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.Services.ModeHandler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics.Products.Sl6Plus
{
    /// <summary>
    /// The two attributes declare this class as the IDeviceDiagnosticsHandler for both product
    /// types they name.
    /// </summary>
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(AlvoRia.Models.Products.SL6Plus))]
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(AlvoRia.Products.SL6))]
    public class Sl6PlusDiagnosticsHandler : IDeviceDiagnosticsHandler, IDisposable
    {
        /// <summary>
        /// Delay between rounds of the voice-station status poll, the offline demo loop and the ASU
        /// poll started by StartMainUnitPolling. The main-unit status poll waits a fixed 1.5 s
        /// instead.
        /// </summary>
        private readonly TimeSpan StatusUpdatePollPeriod = TimeSpan.FromMilliseconds(800);
        /// <summary>
        /// Minimum firmware versions for optional features. Each gated item, command or parse step
        /// is used only when deviceInfo.FirmwareVersion is at least the given version. For example,
        /// a device on 4.50 gets the operator-name and battery-test items but none of the 6.0 ones.
        /// </summary>
        private readonly Version readOperatorNameImplementedVersion = new Version(4, 50);
        private readonly Version readNetworkTypeImplementedVersion = new Version(6, 0);
        private readonly Version listAvailableOperatorsImplementedVersion = new Version(6, 0);
        private readonly Version readBatteryTestOngoingImplementedVersion = new Version(4, 50);
        private readonly Version testAlarmButtonImplementedVersion = new Version(4, 51);
        private readonly Version readPstnGsmStatusImplementedVersion = new Version(4, 80);
        private readonly Version readEthernetAvailableVersion = new Version(4, 95);
        private readonly Version batteryVoltageStatusImplementedVersion = new Version(6, 0);
        private readonly Version ipStatusInfoImplemenetedVersion = new Version(6, 0);
        private readonly Version batteryDetectedImplemenetedVersion = new Version(6, 0);
        /// <summary>
        /// Pause between consecutive bus communication tests. A running bus test therefore sends
        /// one request every 200 ms plus the request's own round-trip time.
        /// </summary>
        private readonly TimeSpan BusComTestPollPeriod = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Parameter ids looked up in the configuration to label the two inputs. SetInputTypes
        /// stores their list text in inputOneType and inputTwoType, which stay empty if every read
        /// attempt fails.
        /// </summary>
        private const string INPUT_ONE_TYPE = "INPUT_1_TYPE";
        private const string INPUT_TWO_TYPE = "INPUT_2_TYPE";
        private string inputOneType;
        private string inputTwoType;
        /// <summary>
        /// Lookup tables that turn the codes in bytes 8, 9 and 10 of a main-unit status reply into
        /// localized text. A code missing from a table is shown as a "not found" text instead. The
        /// tables are filled in the constructor, once the localizer is available.
        /// </summary>
        private Dictionary<int, string> ipStatusPairs;
        private Dictionary<int, string> ipComModePairs;
        private Dictionary<int, string> ipComErrorPairs;

        /// <summary>
        /// The live list the view shows. It is cleared and refilled whenever the view switches
        /// between main unit, voice station and network list. Every change is announced through one
        /// of the item events.
        /// </summary>
        private readonly List<IDeviceDiagnosticsItem> items;
        private readonly AlvoRia.ComInterfaces.IComIf comIf;
        private readonly DeviceInfo deviceInfo;
        private readonly IUserDialogs userDialogs;
        private readonly ILocalizer localizer;
        private readonly ILogger logger;
        private readonly App.IApp app;
        private readonly DeviceDiagnosticsConfig config;
        private readonly IMessengerHub messengerHub;
        private readonly IConfigModeService configModeService;
        private readonly ConfigurationHandler configurationHandler;
        /// <summary>
        /// Kept as fields so the polling and demo loops can rename these two items directly. They
        /// are only assigned when the firmware supports them.
        /// </summary>
        private InputItem operatorNameItem;
        private InputItem networkTypeItem;

        /// <summary>
        /// Cancels the main-unit status poll, and also the ASU poll started by
        /// StartMainUnitPolling. A new source replaces it each time a poll starts.
        /// </summary>
        private CancellationTokenSource mainUnitCancellationTokenSource;
        private bool isInitialized;
        /// <summary>
        /// True while a single voice station's items are shown. It makes Pop return to the main
        /// list and lets StopBusTestAndStartPolling restart the station poll.
        /// </summary>
        private bool isShowingVoiceStation;
        /// <summary>
        /// Set while Pop's background return to the main list runs. While it is set, further back
        /// presses are refused.
        /// </summary>
        private bool isBackLocked;
        /// <summary>
        /// Held for each round of the main-unit poll and of the voice-station poll, so only one of
        /// them talks to the device at a time.
        /// </summary>
        private readonly SemaphoreSlim mutex;
        /// <summary>
        /// Cached network list, holding NetworkItem entries plus a refetch ActionItem. When it is
        /// null, the next TryListAvailableNetworks fetches from the device. Otherwise the cache is
        /// shown and only unfinished ASU measurements are repeated.
        /// </summary>
        private List<object> networkItems;
        private IProgressDialog listingNetworksLoadingDialog;
        /// <summary>
        /// Sample values for the offline network list. They are only filled from firmware 6.0, the
        /// same version that adds the network list entry.
        /// </summary>
        private string[] dummyOperators;
        private string[] dummyNetworkTypes;
        /// <summary>
        /// gsmNetworkCts limits each wait for a GSM network to one minute, and listNetworkCts
        /// limits a whole network listing to fifteen minutes. StopMainUnitPolling cancels both.
        /// </summary>
        private CancellationTokenSource gsmNetworkCts;
        private CancellationTokenSource listNetworkCts;

        /// <summary>
        /// voiceStationUpdateTaskCts stops the voice-station status poll, and
        /// voiceStationBusTestCts stops a running bus test.
        /// </summary>
        private CancellationTokenSource voiceStationUpdateTaskCts;
        private CancellationTokenSource voiceStationBusTestCts;
        /// <summary>
        /// The station whose items are shown. In the main view it is a placeholder at address 1, so
        /// the bus test started from the main view targets address 1.
        /// </summary>
        private VoiceStationInfo currentVoiceStation;
        /// <summary>
        /// Bus-test counters and buttons. They are recreated with every item list, and StartBusTest
        /// writes into whichever instances are current.
        /// </summary>
        private TextItem successTextItem;
        private TextItem timeoutTextItem;
        private TextItem errorTextItem;
        private ActionItem busTestItem;
        private ActionItem stopBusTestItem;
        public List<UnitStateProperty> BusStationStateProperties { get; set; }

        public IReadOnlyList<IDeviceDiagnosticsItem> Items => items;

        public event EventHandler PrepareClearAll;

        /// <summary>
        /// These events start with empty handlers, so they can be invoked without a null check.
        /// PrepareClearAll has no default and is raised with a null check.
        /// </summary>
        public event EventHandler<int> ItemDeleted = (a, b) => { };
        public event EventHandler<int> ItemAdded = (a, b) => { };
        public event EventHandler ItemsUpdated = (a, b) => { };
        /// <summary>
        /// Only stores dependencies and builds the code lookup tables. Nothing talks to the device
        /// until Initialize and StartAsync run.
        /// </summary>
        public Sl6PlusDiagnosticsHandler(IProduct device, AlvoRia.ComInterfaces.IComIf comIf, IUserDialogs userDialogs,
            ILocalizer localizer, ILogger logger, App.IApp app, DeviceDiagnosticsConfig config,
            IMessengerHub messengerHub, IConfigModeService configModeService, ConfigurationHandler configurationHandler)
        {
            deviceInfo = device.DeviceInfo;
            this.userDialogs = userDialogs;
            this.comIf = comIf;
            this.localizer = localizer;
            this.logger = logger;
            this.config = config;
            this.messengerHub = messengerHub;
            this.app = app;
            this.configModeService = configModeService;
            this.configurationHandler = configurationHandler;

            items = new List<IDeviceDiagnosticsItem>();

            isInitialized = false;
            isShowingVoiceStation = false;
            isBackLocked = false;
            // All three token sources start live, so the first Cancel or Dispose on any of them
            // has an object to act on.
            mainUnitCancellationTokenSource = new CancellationTokenSource();
            voiceStationUpdateTaskCts = new CancellationTokenSource();
            voiceStationBusTestCts = new CancellationTokenSource();
            // An initial count of 1 makes the semaphore behave as a mutual-exclusion lock.
            mutex = new SemaphoreSlim(1);

            InitIpStatusPairs();
            InitIpComModePairs();
            InitIpComErrorPairs();
            inputOneType = string.Empty;
            inputTwoType = string.Empty;
        }

        private void InitIpStatusPairs()
        {
            ipStatusPairs = new Dictionary<int, string>
            {
                { 0, localizer["IP_STATUS_NOT_INITIALIZED"] },
                { 1, localizer["IP_STATUS_WAITING_FOR_GSM_NETWORK"] },
                { 2, localizer["IP_STATUS_AUTO_CONFIGURE_VIA_SMS"] },
                { 3, localizer["IP_STATUS_GSM_IP_INITIALIZATION"] },
                { 4, localizer["IP_STATUS_WAITING_FOR_GPRS_NETWORK"] },
                { 5, localizer["IP_STATUS_ACTIVATING_IP_CONTEXT"] },
                { 6, localizer["IP_STATUS_INITIALIZATION_ERROR"] },
                { 7, localizer["IP_STATUS_CONNECTING"] },
                { 8, localizer["IP_STATUS_STARTUP_INITIALIZATION"] },
                { 9, localizer["IP_STATUS_INITIALIZED"] }
            };
        }

        private void InitIpComModePairs()
        {
            ipComModePairs = new Dictionary<int, string>
            {
                { 0, localizer["IP_COM_MODE_DISABLED"] },
                { 1, localizer["IP_COM_MODE_NOT_INITIALIZED"] },
                { 2, localizer["IP_COM_MODE_CLOSED"] },
                { 3, localizer["IP_COM_MODE_CONNECTING"] },
                { 4, localizer["IP_COM_MODE_CONNECTED"] },
            };
        }

        private void InitIpComErrorPairs()
        {
            ipComErrorPairs = new Dictionary<int, string>
            {
                { 0, localizer["IP_COM_ERROR_NO_ERROR"] },
                { 1, localizer["IP_COM_ERROR_GSM_MODULE_INIT_FAILED"] },
                { 2, localizer["IP_COM_ERROR_READ_OPERATOR_NAME_FAILED"] },
                { 3, localizer["IP_COM_ERROR_AUTO_CONFIG_TIMEOUT"] },
                { 4, localizer["IP_COM_ERROR_INIT_SOCKET_CONTEXT_ERROR"] },
                { 5, localizer["IP_COM_ERROR_INIT_SOCKET_CONTEXT_CONFIG_ONE_FAILED"] },
                { 6, localizer["IP_COM_ERROR_INIT_SOCKET_CONTEXT_CONFIG_TWO_FAILED"] },
                { 7, localizer["IP_COM_ERROR_INITIALIZE_SKIP_ESCAPE_FAILED"] },
                { 8, localizer["IP_COM_ERROR_UNKNOWN_INITIALIZATION_ERROR"] },
                { 9, localizer["IP_COM_ERROR_GPRS_NETWORK_TIMEOUT"] },
                { 10, localizer["IP_COM_ERROR_GPRS_NETWORK_FAILURE"] },
                { 11, localizer["IP_COM_ERROR_CHECK_CONTEXT_NETWORK_ERROR"] },
                { 12, localizer["IP_COM_ERROR_IP_CONTEXT_ACTIVATION_FAILURE"] },
                { 13, localizer["IP_COM_ERROR_UNEXPECTED_IP_CONTEXT_ACTIVATION_ERROR"] },
                { 14, localizer["IP_COM_ERROR_IP_COM_PARAM_ERROR"] },
                { 15, localizer["IP_COM_ERROR_GSM_MODULE_STATUS_ERROR"] },
                { 16, localizer["IP_COM_ERROR_IP_COM_TIMEOUT"] },
            };
        }

        /// <summary>
        /// Builds the main-unit list only on the first call; later calls return at once. After
        /// that, the list is rebuilt only through Pop and the other view switches.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
                return;

            isInitialized = true;
            PopulateMainUnitItems();

            if (deviceInfo.FirmwareVersion >= listAvailableOperatorsImplementedVersion)
            {
                dummyOperators = new string[] { "Telia", "Tele 2", "Hallon", "Tre", "Telenor", "Halebop", "Comviq" };
                dummyNetworkTypes = new string[] { "2G", "3G", "4G", "5G" };
            }
        }

        /// <summary>
        /// Clears first so listeners get PrepareClearAll and ItemsUpdated before the new items go
        /// in. No event follows the adds, so callers raise ItemsUpdated afterwards, as
        /// ShowMainUnitDataAsync does.
        /// </summary>
        private void PopulateMainUnitItems()
        {
            ClearAllItems();
            GetMainUnitItems().ForEach(item => items.Add((item as IDeviceDiagnosticsItem)));
        }

        /// <summary>
        /// Switches device traffic to the main view. It stops any voice-station poll, makes a fresh
        /// token for this view, scans for voice stations (which may append items) and only then
        /// starts the background status poll.
        /// </summary>
        private async Task ShowMainUnitDataAsync()
        {
            voiceStationUpdateTaskCts?.Cancel();
            mainUnitCancellationTokenSource?.Dispose();
            mainUnitCancellationTokenSource = new CancellationTokenSource();
            var mainUnitToken = mainUnitCancellationTokenSource.Token;
            ItemsUpdated.Invoke(this, EventArgs.Empty);
            // Awaited before polling starts, so the station queries don't compete with status
            // requests.
            await SniffForVoiceStationsAsync(mainUnitToken);
            UpdateStatusTask(mainUnitToken);
        }

        /// <summary>
        /// Builds the main-unit items in display order, adding optional items by firmware version.
        /// It also recreates the bus-test text items and buttons and resets currentVoiceStation to
        /// address 1, so the bus test in this view runs against station 1.
        /// </summary>
        private List<object> GetMainUnitItems()
        {
            successTextItem = new TextItem("SUCCESSFUL", BusTestMessage("SUCCESSFUL", 0));
            timeoutTextItem = new TextItem("TIMEOUT", BusTestMessage("TIMEOUT", 0));
            errorTextItem = new TextItem("ERROR", BusTestMessage("ERROR", 0));

            currentVoiceStation = new VoiceStationInfo
            {
                Address = 1
            };
            busTestItem = new ActionItem("BUS_TEST", "[SL6_BUS_TEST]",
                new ActionItemProvider(currentVoiceStation.Address, StartBusTest));
            stopBusTestItem = new ActionItem("STOP_BUS_TEST", "[STOP_BUS_TEST]", false,
                new CancellableActionItemProvider(StopBusTestAndStartPolling));

            var items = new List<object>
            {
                new HeaderItem("[I/O]"),
                new OutputItem("[RELAY] 1", "ic_relay", 32, 3, 0, new OutputMessageProvider(), comIf),
                new OutputItem("[RELAY] 2", "ic_relay", 64, 3, 1, new OutputMessageProvider(), comIf),
                new OutputItem("[EMERGENCY_BELL]", "ic_alert_active", 128, 3, 2, new OutputMessageProvider(), comIf),
                new OutputItem("[EMERGENCY_LIGHT]", "ic_highlight", 1, 4, 3, new OutputMessageProvider(), comIf),
                new InputItem("[INPUT] 1", "ic_input", 1, 3, (message, item) =>
                {
                    // Masks byte BytePosition of the status reply with BitPosition; any set bit
                    // makes the input read as active. The label is rebuilt on each update, so an
                    // input type that failed to load shows as "[INPUT] 1 ()".
                    item.Value = Convert.ToBoolean(message[item.BytePosition] & item.BitPosition);
                    item.Name = "[INPUT] 1 (" + inputOneType + ")";
                }),
                new InputItem("[INPUT] 2", "ic_input", 2, 3, (message, item) =>
                {
                    item.Value = Convert.ToBoolean(message[item.BytePosition] & item.BitPosition);
                    item.Name = "[INPUT] 2 (" + inputTwoType + ")";
                })
            };
            
            if (deviceInfo.FirmwareVersion >= testAlarmButtonImplementedVersion)
            {
                items.Add(new ActionItem("[TEST_THE_ALARM_BUTTON]",
                    new CancellableActionItemProvider(EmergencyButtonTest)));
            }

            items.Add(new HeaderItem("[POWER]"));
            items.Add(new InputItem("[MAINS_STATUS]", "ic_mains", 16, 3));
            items.Add(new InputItem("[BATTERY_STATUS]", "ic_battery", 8, 3));
            if (deviceInfo.FirmwareVersion >= batteryDetectedImplemenetedVersion)
            {
                items.Add(new InputItem("[BATTERY_DETECTED]", "ic_battery", 32, 4));
            }
            if (deviceInfo.FirmwareVersion >= readBatteryTestOngoingImplementedVersion)
            {
                items.Add(new InputItem("BATTERY_TEST_ONGOING", "[BATTERY_TEST_ONGOING]", "ic_battery_ekg", 4, 4));
            }

            if (deviceInfo.FirmwareVersion >= batteryVoltageStatusImplementedVersion)
            {
                // The voltage is a big-endian 16-bit value in bytes 6 and 7. For example, bytes
                // 0x0C and 0x80 give 3072 + 128 = 3200 mv.
                items.Add(new InputItem("BATTERY_VOLTAGE", "[BATTERY_VOLTAGE]", "ic_battery", (message, item) =>
                {
                    int value = message[6] << 8;
                    value |= message[7];
                    item.Name = "[BATTERY_VOLTAGE]" + string.Format(": " + "{0} mv", value);
                }));
            }

            items.Add(new ActionItem("[TEST_THE_BATTERY]", new CancellableActionItemProvider(StartBatteryTest)));
            items.Add(new ActionItem("[CLEAR_BATTERY_FAIL]", new CancellableActionItemProvider(ClearBatteryFail)));
            items.Add(new HeaderItem("[INTERFACE]"));
            items.Add(new InputItem("[ALARM_ONGOING]", "ic_alarm", 2, 4));
            items.Add(new ActionItem("[CLEAR_ACTIVE_ALARM]", new CancellableActionItemProvider(ClearActiveAlarm)));
            items.Add(new InputItem("[INTERFACE_NET_AVAILABLE]", "ic_interface", 4, 3));
            if (deviceInfo.FirmwareVersion >= readPstnGsmStatusImplementedVersion)
            {
                items.Add(new InputItem("PSTN_INTERFACE_AVAILABLE", "[PSTN_INTERFACE_AVAILABLE]", "ic_interface", 8, 4));
                items.Add(new InputItem("GSM_INTERFACE_AVAILABLE", "[GSM_INTERFACE_AVAILABLE]", "ic_interface", 16, 4));
            }

            if (deviceInfo.FirmwareVersion >= readEthernetAvailableVersion)
            {
                items.Add(new InputItem("NIF_ETHERNET_AVAILABLE", "[NIF_ETHERNET_AVAILABLE]", "ic_interface", 64, 4));
            }

            if (deviceInfo.FirmwareVersion >= readOperatorNameImplementedVersion)
            {
                // Starts with a no-op update because its name and value come from the separate
                // operator-name read in the polling or demo loop.
                items.Add(operatorNameItem = new InputItem("OPERATOR_NAME", "[OPERATOR_NAME]", "ic_aerial", (_, _) => {}));
            }

            if (deviceInfo.FirmwareVersion >= readNetworkTypeImplementedVersion)
            {
                items.Add(networkTypeItem = new InputItem("NETWORK_TYPE_NAME", "[NETWORK_TYPE_NAME]", "ic_aerial"));
            }
            
            if (deviceInfo.FirmwareVersion >= ipStatusInfoImplemenetedVersion)
            {
                // The three IP items each translate one byte (8, 9 or 10) through the lookup
                // tables built in the constructor.
                items.Add(new InputItem("IP_STATUS_INFO", "[IP_STATUS_INFO]", "ic_aerial", (message, item) =>
                {
                    ipStatusPairs.TryGetValue(message[8], out string ipStatusInfo);
                    item.Name = "[IP_STATUS_INFO]" + ": " + (ipStatusInfo ?? localizer["IP_STATUS_CODE_NOT_FOUND"]);
                }));
                items.Add(new InputItem("IP_COM_MODE", "[IP_COM_MODE]", "ic_aerial", (message, item) =>
                {
                    ipComModePairs.TryGetValue(message[9], out string ipComMode);
                    item.Name = "[IP_COM_MODE]" + ": " + (ipComMode ?? localizer["IP_COM_MODE_CODE_NOT_FOUND"]);
                }));
                items.Add(new InputItem("IP_COM_ERROR", "[IP_COM_ERROR]", "ic_aerial", (message, item) =>
                {
                    ipComErrorPairs.TryGetValue(message[10], out string ipComError);
                    item.Name = "[IP_COM_ERROR]" + ": " + (ipComError ?? localizer["IP_COM_ERROR_CODE_NOT_FOUND"]);
                }));
            }

            items.Add(new InputItem("ASU", "[ASU]", "ic_signal_cellular", (message, item) =>
            {
                // The ASU is byte 5. Values 99 and 0xFF give 0 %, values under 30 are scaled by
                // 3.4 (15 gives 51 %), and 30 or more is capped at 100 %. The item reads as active
                // only when the level is above 0; GetASUAndStatus applies the same rule.
                byte asu = message.Data[5];
                int asuLevel = 0;
                switch (asu)
                {
                    case 99:
                    case 0xFF:
                        break;
                    default:
                        if (asu < 30)
                        {
                            asuLevel = (int) (asu * 3.4f);
                        }
                        else
                        {
                            asuLevel = 100;
                        }
                        break;
                }

                item.Name = "[ASU]" + string.Format(": {0} ({1}%)", asu, asuLevel);
                item.Value = asuLevel > 0;
            }));
            items.Add(new HeaderItem("[BUS_TEST]"));
            items.Add(successTextItem);
            items.Add(timeoutTextItem);
            items.Add(errorTextItem);
            items.Add(busTestItem);
            items.Add(stopBusTestItem);

            // The network list entry only appears from firmware 6.0. Tapping it runs
            // TryListAvailableNetworks, which replaces the whole list.
            if (deviceInfo.FirmwareVersion >= listAvailableOperatorsImplementedVersion)
            {
                items.Add(new HeaderItem("[LIST_AVAILABLE_NETWORKS_HEADER]"));
                var listAvailableNetworksSubgroup = new SubgroupItem("LIST_AVAILABLE_NETWORKS_SUBGROUP_NAME", "ic_aerial", localizer["LIST_AVAILABLE_NETWORKS_SUBGROUP_NAME"] ?? "", " " + localizer["FETCH_NETWORKS"] + " > ", TryListAvailableNetworks);
                items.Add(listAvailableNetworksSubgroup);
            }
            
            // LIST_VOICE_STATIONS reruns the station scan, which first removes the station entries
            // at the end of the list and then appends the stations it finds.
            items.Add(new HeaderItem("[VOICE_STATIONS]"));
            items.Add(new ActionItem("[REREGISTER_VOICE_STATIONS]", new CancellableActionItemProvider(ReRegisterVoiceStationsAsync)));
            items.Add(new ActionItem("[LIST_VOICE_STATIONS]", new CancellableActionItemProvider(SniffForVoiceStationsAsync)));

            return items;
        }

        /// <summary>
        /// StartAsync, Pop, the network listing and StartMainUnitPolling send this login before
        /// they poll. StopAsync sends the matching logout.
        /// </summary>
        public Task EnterTestMode(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.TestFunctionModeLogin();
            return comIf.SendReceive(cmd, cancellationToken);
        }

        public Task ExitTestMode(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.TestFunctionModeLogout();
            return comIf.SendReceive(cmd, cancellationToken);
        }

        /// <summary>
        /// Each command method below builds one command and returns the send/receive task
        /// unchanged, so errors and cancellation reach the caller. The action item providers that
        /// call them swallow only TaskCanceledException.
        /// </summary>
        public Task StartBatteryTest(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.TestBattery();
            return comIf.SendReceive(cmd, cancellationToken);
        }

        public Task ClearBatteryFail(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.ClearBatteryFail();
            return comIf.SendReceive(cmd, cancellationToken);
        }

        public Task ClearActiveAlarm(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.ClearActiveAlarm();
            return comIf.SendReceive(cmd, cancellationToken);
        }

        public Task ReRegisterVoiceStationsAsync(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.BusReInit();
            return comIf.SendReceive(cmd, cancellationToken);
        }

        /// <summary>
        /// Throws for firmware older than 4.50 before anything is sent. Otherwise it returns the
        /// command with its reply attached, for ReadOperatorName and the network-type parse to
        /// read.
        /// </summary>
        private async Task<SerialDataCommand> GetOperatorNameNetworkData(CancellationToken cancellationToken)
        {
            if (deviceInfo.FirmwareVersion < readOperatorNameImplementedVersion)
            {
                throw new Exception(
                    $"Device does non support this function. It needs to be {readOperatorNameImplementedVersion}, actual {deviceInfo.FirmwareVersion}");
            }

            var cmd = SL6PlusCommands.ReadOperatorName();
            await comIf.SendReceive(cmd, cancellationToken);
            return cmd;
        }

        /// <summary>
        /// Returns an empty string when no reply arrived.
        /// </summary>
        private string ReadOperatorName(SerialDataCommand cmd)
        {
            if (cmd.Response != null)
            {
                // Byte 3 is the result code. Any result other than Ok shows that result's
                // localized text in place of a name.
                var result = (SL6PlusCommands.ReadOperatorNameResults)cmd.Response.ReceivedMessage.Data[3];
                if (result == SL6PlusCommands.ReadOperatorNameResults.Ok)
                {
                    // The name spans from index 4 to the end, minus the checksum and, from firmware
                    // 6.0, the network type status and code. Example: Count 12 gives 7 bytes,
                    // indexes 4 to 10 (5 bytes from firmware 6.0).
                    return Encoding.UTF8.GetString(cmd.Response.ReceivedMessage.Data.ToArray(), 4, (int)cmd.Response.ReceivedMessage.Data.Count - (deviceInfo.FirmwareVersion >= readNetworkTypeImplementedVersion ? 7 : 5));
                }
                return localizer[result.GetDisplayKey()];
            }
            return "";
        }

        /// <summary>
        /// The network-type code is the second-to-last byte of the reply. The caller reads it only
        /// when the byte before it is 0.
        /// </summary>
        private string TryReadNetworkTypeResult(List<byte> data)
        {
            var result = (SL6PlusCommands.ReadNetworkTypeResults)data[data.Count - 2];
            return localizer[result.GetDisplayKey()];
        }

        /// <summary>
        /// Keep-alive messages run during the test and stop afterwards. On a phony link it waits 2
        /// s and reports Ok. Cancellation ends silently without an alert, and other exceptions
        /// propagate to the caller.
        /// </summary>
        public async Task EmergencyButtonTest(CancellationToken cancellationToken)
        {
            try
            {
                if (deviceInfo.FirmwareVersion < testAlarmButtonImplementedVersion)
                {
                    throw new Exception(
                        $"Device does non support this function. It needs to be {testAlarmButtonImplementedVersion}, actual {deviceInfo.FirmwareVersion}");
                }

                var cmd = SL6PlusCommands.EmergencyButtonTest();
                SL6PlusCommands.EmergencyButtonTestResults result = SL6PlusCommands.EmergencyButtonTestResults.Failed;
                // The loading dialog closes when the using block ends, before the result alert
                // appears.
                using (userDialogs.Loading())
                {
                    if (!comIf.IsPhony)
                    {
                        messengerHub.Publish(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
                        await comIf.SendReceive(cmd, cancellationToken);
                    }
                    else
                    {
                        await Task.Delay(2000);
                    }
                }

                if (comIf.IsPhony)
                {
                    result = SL6PlusCommands.EmergencyButtonTestResults.Ok;
                }
                else
                {
                    // The stop is sent only on the real-link path, matching the start that was
                    // published inside the loading block.
                    messengerHub.Publish(this, new KeepAliveStopMessage());
                    result = (SL6PlusCommands.EmergencyButtonTestResults) cmd.Response.ReceivedMessage.Data[3];
                }

                await userDialogs.AlertAsync(localizer[result.GetDisplayKey()], localizer["TEST_RESULT"]);
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Does nothing on a phony link, where the offline demo loop feeds canned replies instead.
        /// </summary>
        private async Task GetMainUnitStatus(CancellationToken cancellationToken)
        {
            if (!comIf.IsPhony)
            {
                var cmd = SL6PlusCommands.ReadMainUnitStatus();
                await comIf.SendReceive(cmd, cancellationToken);
                if (cmd.Response != null)
                {
                    ParseMainUnitStatusResponse(cmd.Response.ReceivedMessage);
                }
            }
        }

        /// <summary>
        /// Every item gets the same reply and reads its own bytes from it. A reply whose byte 1 is
        /// below 4 is rejected with an exception. Exceptions raised while items update are
        /// swallowed.
        /// </summary>
        private void ParseMainUnitStatusResponse(SlProtocolMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Data[1] < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(message),
                    $"Expected a message length of 4, actual: {message.Data[1]}");
            }

            try
            {
                items.ForEach(item => item.OnValueUpdated(message));
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Runs the main-unit poll on a background task until the token is cancelled. Each round
        /// takes the mutex, sometimes reads the operator name, reads the status, releases the mutex
        /// and waits 1.5 s. On a phony link the demo loop runs instead.
        /// </summary>
        private void UpdateStatusTask(CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
            {
                OffLineDemoTask(cancellationToken);
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    var readOperatorNameCount = 0;
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        await mutex.WaitAsync(cancellationToken);
                        try
                        {
                            if (deviceInfo.FirmwareVersion >= readOperatorNameImplementedVersion)
                            {
                                // The post-decrement test is true on the first round and then on
                                // every fourth round. After a read sets the counter to 3, the next
                                // rounds see 3, 2 and 1, and the round that sees 0 reads again. At
                                // 1.5 s per round, the name refreshes about every 6 s.
                                if (readOperatorNameCount-- == 0)
                                {
                                    if (comIf.IsPhony)
                                    {
                                        operatorNameItem.Name = localizer["NOT_AVAILABLE"];
                                        operatorNameItem.Value = false;
                                        if (deviceInfo.FirmwareVersion >= readNetworkTypeImplementedVersion)
                                        {
                                            networkTypeItem.Name = localizer["NOT_AVAILABLE"];
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The counter is reset before the read, so a failed
                                            // read is retried four rounds later rather than on the
                                            // next round.
                                            readOperatorNameCount = 3;
                                            var cmd = await GetOperatorNameNetworkData(cancellationToken);
                                            var readOperatorName = ReadOperatorName(cmd);
                                            var operatorNameResult =
                                                (SL6PlusCommands.ReadOperatorNameResults) cmd.Response.ReceivedMessage
                                                    .Data[3];
                                            operatorNameItem.Name = "[OPERATOR_NAME]" + ": " + readOperatorName;
                                            // The operator item counts as active for every result
                                            // except NotAvailable. Other failure results still
                                            // show their localized text as the name.
                                            operatorNameItem.Value = operatorNameResult !=
                                                                     SL6PlusCommands.ReadOperatorNameResults
                                                                         .NotAvailable;
                                            var operatorNameResponse = cmd.Response.ReceivedMessage.Data;
                                            if (deviceInfo.FirmwareVersion >= readNetworkTypeImplementedVersion)
                                            {
                                                // The byte third from the end must be 0 for the type
                                                // code after it to be decoded. For example, with
                                                // Count 12, byte 9 is checked and byte 10 is
                                                // decoded.
                                                string networkTypeName = operatorNameResponse[operatorNameResponse.Count - 3] == 0x00 ? TryReadNetworkTypeResult(operatorNameResponse) : localizer["NOT_AVAILABLE"];
                                                networkTypeItem.Name = "[NETWORK_TYPE_NAME]" + ": " + networkTypeName;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                            await GetMainUnitStatus(cancellationToken);
                        }
                        catch (Exception e)
                        {
                            // An error inside a round is logged and polling continues.
                            // Cancellation surfaces from the mutex wait or the delay and ends the
                            // loop through the outer catch, which logs it as well.
                            logger.LogError(e);
                        }
                        finally
                        {
                            // Released in finally, so a failed round does not leave the
                            // voice-station poll blocked on the mutex.
                            mutex.Release();
                        }
                        await Task.Delay(TimeSpan.FromMilliseconds(1500), cancellationToken);
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Rescans bus addresses 1 to 6 and rebuilds the station entries at the end of the list. It
        /// has no effect on a phony link, and cancellation ends it quietly.
        /// </summary>
        private async Task SniffForVoiceStationsAsync(CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
            {
                return;
            }
            try
            {
                using var progressDialog = userDialogs.Progress();
                // Walks back from the end, removing station subgroups, and stops at the first item
                // that isn't a subgroup. The network subgroup is kept, index 0 is never checked,
                // and each removal raises ItemDeleted with the removed index.
                for (int i = items.Count - 1; i > 0; i--)
                {
                    if (items[i] is not SubgroupItem) break;
                    if (((SubgroupItem) items[i]).Tag != "LIST_AVAILABLE_NETWORKS_SUBGROUP_NAME")
                    {
                        items.RemoveAt(i);
                        ItemDeleted.Invoke(this, i);
                    }
                }
                for (int i = 1; i <= 6; i++)
                {
                    var vs = await GetVoiceStationInfo(i, cancellationToken);
                    // Integer percentage: station 1 gives 16, station 3 gives 50 and station 6
                    // gives 100.
                    progressDialog.PercentComplete = (i * 100) / 6;
                    if (vs != null)
                    {
                        var item = new SubgroupItem("ic_voice_station",
                            string.Format("{0}: {1}, V{2}", vs.Address, vs.SerialNumber, vs.FirmwareVersion),
                            " " + localizer["ENTER"] + " > ",
                            vs, EnterVoiceStation);
                        items.Add(item);
                        // The sender is the new item rather than the handler, and the index is the
                        // item's position after it was appended.
                        ItemAdded.Invoke(item, items.IndexOf(item));
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs when a station entry is tapped and switches the list to that station.
        /// </summary>
        private void EnterVoiceStation(VoiceStationInfo vs)
        {
            isShowingVoiceStation = true;
            ShowVoiceStationList(vs);
        }

        /// <summary>
        /// Drives the offline view. Every 800 ms it rotates the operator and network-type names and
        /// passes the next of five canned status messages through the normal parser. Each index
        /// wraps back to 0 at the end of its array.
        /// </summary>
        private void OffLineDemoTask(CancellationToken cancellationToken)
        {
            Task.Run(async () =>
            {
                try
                {
                    var operatorIndex = 0;
                    var networkTypeIndex = 0;
                    var messageIndex = 0;
                    var operators = new string[] {"Telia", "Tele2", "Tre", "Telenor", "Hallon", "Comviq", "Orange", "Verizon"};
                    var networkTypes = new string[] {"2G", "3G", "4G"};
                    SlProtocolMessage[] messages = new SlProtocolMessage[]
                    {
                        new SlProtocolMessage(0xc2, new byte[] {0,0x00,0x18,0xff}),
                        new SlProtocolMessage(0xc2, new byte[] {0,0x01,0x18,0xff}),
                        new SlProtocolMessage(0xc2, new byte[] {0,0x41,0x18,0x0F}),
                        new SlProtocolMessage(0xc2, new byte[] {0,0x42,0x18,0x0F}),
                        new SlProtocolMessage(0xc2, new byte[] {0,0x30,0x18,0x0F}),
                    };

                    while (!cancellationToken.IsCancellationRequested)
                    {
                        if (deviceInfo.FirmwareVersion >= readOperatorNameImplementedVersion)
                        {
                            string operatorValue = operators[operatorIndex++];
                            // Post-increment, then wrap. With eight operators, index 7 is shown
                            // and the counter becomes 8, which resets to 0.
                            operatorIndex = (operatorIndex == operators.Length)? 0 : operatorIndex;
                            operatorNameItem.Name = "[OPERATOR_NAME]" + ": " + operatorValue;
                            operatorNameItem.Value = true;
                        }

                        if (deviceInfo.FirmwareVersion >= readNetworkTypeImplementedVersion)
                        {
                            string networkTypeValue = networkTypes[networkTypeIndex++];
                            networkTypeIndex = (networkTypeIndex == networkTypes.Length)? 0 : networkTypeIndex;
                            networkTypeItem.Name = "[NETWORK_TYPE_NAME]" + ": " + networkTypeValue;
                        }
                        
                        // Canned messages go through the same parser as device replies, so every
                        // item's update logic runs offline too.
                        ParseMainUnitStatusResponse(messages[messageIndex++]);
                        messageIndex = (messageIndex == messages.Length)? 0 : messageIndex;
                        await Task.Delay(StatusUpdatePollPeriod, cancellationToken);
                    }
                }
                catch (TaskCanceledException)
                {
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Stops keep-alive and all three view loops before logging out of test mode with the
        /// caller's token. The network-listing tokens are not touched here.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            messengerHub.Publish(this, new KeepAliveStopMessage());
            mainUnitCancellationTokenSource?.Cancel();
            voiceStationUpdateTaskCts?.Cancel();
            voiceStationBusTestCts?.Cancel();
            await ExitTestMode(cancellationToken);
        }

        /// <summary>
        /// Cancels every background loop, including the network listing and the GSM wait, and stops
        /// keep-alive. It does not leave test mode.
        /// </summary>
        public void StopMainUnitPolling()
        {
            listNetworkCts?.Cancel();
            gsmNetworkCts?.Cancel();
            mainUnitCancellationTokenSource?.Cancel();
            voiceStationUpdateTaskCts?.Cancel();
            voiceStationBusTestCts?.Cancel();
            messengerHub.Publish(this, new KeepAliveStopMessage());
        }

        /// <summary>
        /// Input types are read first through config mode. Keep-alive and the test-mode login
        /// follow, then the main view with its station scan and status poll.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await SetInputTypes();
            // Not awaited, so the test-mode login is sent right after the keep-alive start is
            // published.
            messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
            await EnterTestMode(cancellationToken);
            await ShowMainUnitDataAsync();
        }

        /// <summary>
        /// Makes up to ten attempts. Each attempt enters config mode, reads both input-type
        /// parameters, leaves config mode and stops the loop on success. A failed attempt waits
        /// 1000 + 100·i ms, from 1.0 s after the first to 1.9 s after the tenth. If every attempt
        /// fails, both types stay empty.
        /// </summary>
        private async Task SetInputTypes()
        {
            var token = new CancellationTokenSource().Token;
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    token = new CancellationTokenSource().Token;
                    await configModeService.EnterConfigMode(token);
                    // First throws if the parameter id is missing from the configuration. That
                    // error is logged and retried like any other failure.
                    var inputOneTypeControl = (OptionsControl)configurationHandler.Configuration.Parameters.First(pbc => pbc.Id == INPUT_ONE_TYPE);
                    await configurationHandler.ReadParameter(inputOneTypeControl, token);
                    inputOneType = inputOneTypeControl.ListText;
                    var inputTwoTypeControl = (OptionsControl)configurationHandler.Configuration.Parameters.First(pbc => pbc.Id == INPUT_TWO_TYPE);
                    await configurationHandler.ReadParameter(inputTwoTypeControl, token);
                    inputTwoType = inputTwoTypeControl.ListText;
                    await configModeService.ExitConfigMode(token);
                    break;
                }
                catch (TaskCanceledException)
                {
                    await Task.Delay(1000 + (100 * i));
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                    await Task.Delay(1000 + (100 * i));
                }
            }
        }

        /// <summary>
        /// Disposes the current instances of the three token sources created in the constructor,
        /// without cancelling them.
        /// </summary>
        public void Dispose()
        {
            mainUnitCancellationTokenSource?.Dispose();
            voiceStationUpdateTaskCts?.Dispose();
            voiceStationBusTestCts?.Dispose();
        }


        /// <summary>
        /// Handles back navigation. It returns true when the main list is shown and the caller may
        /// leave. It returns false when navigation is locked, or when it has started returning to
        /// the main list from a station or the network list.
        /// </summary>
        public bool Pop()
        {
            if (isBackLocked)
            {
                return false;
            }

            // The network view is recognised by its refetch action, or by any NetworkItem in the
            // list.
            var actionItem = items.FirstOrDefault(item => item is ActionItem { Tag: "LIST_AVAILABLE_NETWORKS_ACTION_NAME" });
            var filteredItems = items.OfType<NetworkItem>().ToList();
            if (isShowingVoiceStation || filteredItems.Any() || actionItem != null)
            {
                // Stopped synchronously, so the bus-test counters freeze before the list is
                // rebuilt.
                StopBusTest();
                Task.Run(async () =>
                {
                    isBackLocked = true;
                    try
                    {
                        // Leaving the network view also stops its ASU poll and logs back into test
                        // mode. On iOS it waits an extra second before the station scan starts.
                        if (filteredItems.Any() || actionItem != null)
                        {
                            StopMainUnitPolling();
                            messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
                            await EnterTestMode(CancellationToken.None);
                            if (app.Platform == PlatformType.IOS)
                            {
                                await Task.Delay(1000);
                            }
                        }

                        PopulateMainUnitItems();
                        await ShowMainUnitDataAsync();
                    }
                    catch (TaskCanceledException e)
                    {
                        logger.LogDebug(e);
                    }
                    finally
                    {
                        isBackLocked = false;
                    }
                    isShowingVoiceStation = false;
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// PrepareClearAll goes out before the clear, so listeners still see the old items;
        /// ItemsUpdated follows the clear.
        /// </summary>
        private void ClearAllItems()
        {
            PrepareClearAll?.Invoke(this, EventArgs.Empty);
            if (items != null)
            {
                items.Clear();
                ItemsUpdated.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows available mobile networks in place of the main list. On the first visit it waits
        /// for GSM, fetches the operator count and each operator's data, logs into test mode,
        /// measures ASU for each network and starts status polling. Later visits reuse the cached
        /// items and re-measure only those not yet Completed.
        /// </summary>
        public async Task TryListAvailableNetworks(CancellationToken cancellationToken)
        {
            try
            {
                listNetworkCts = new CancellationTokenSource(TimeSpan.FromMinutes(15));
                // The caller's token is replaced, so only the 15-minute limit or
                // StopMainUnitPolling can cancel this listing.
                cancellationToken = listNetworkCts.Token;
                if (comIf.IsPhony)
                {
                    listingNetworksLoadingDialog = userDialogs.Loading(localizer["FETCHING_AVAILABLE_NETWORKS"]);
                    await Task.Delay(2000);
                    AddDummyNetworks();
                    listingNetworksLoadingDialog?.Dispose();
                }
                else
                {
                    if (networkItems == null)
                    {
                        listingNetworksLoadingDialog = userDialogs.Loading(localizer["WAITING_FOR_GSM_NETWORK"]);
                        networkItems = new List<object>();
                        var refetchAction = new ActionItem("LIST_AVAILABLE_NETWORKS_ACTION_NAME",
                            "[LIST_AVAILABLE_NETWORKS_ACTION_NAME]",
                            new CancellableNetworkItemProvider(TryListAvailableNetworksAgain));
                        // Before the GSM wait, the list is replaced by the refetch action alone,
                        // so the user can restart the listing while waiting.
                        ClearAllItems();
                        networkItems.Add(refetchAction);
                        items.Add(networkItems[0] as IDeviceDiagnosticsItem);
                        ItemsUpdated.Invoke(this, EventArgs.Empty);
                        // HasGSMNetwork returns false after a minute without a network or on any
                        // read error, which ends in the generic catch with the failure alert.
                        // networkItems is already set by then, so the next visit takes the cached
                        // path.
                        if (!await HasGSMNetwork(cancellationToken))
                        {
                            throw new Exception("No GSM network available");
                        }
                        listingNetworksLoadingDialog?.Dispose();
                        listingNetworksLoadingDialog = userDialogs.Loading(localizer["FETCHING_AVAILABLE_NETWORKS"]);
                        var cmd = SL6PlusCommands.FetchNumberOfOperators();
                        await comIf.SendReceive(cmd, cancellationToken);
                        await TryPopulateNetworkList(cmd, cancellationToken);
                    
                        cancellationToken.ThrowIfCancellationRequested();
                        // Test mode is entered again after the operator fetch and before the ASU
                        // measurements. Keep-alive runs only while the measurements are taken.
                        messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
                        await EnterTestMode(cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        await TrySetASUValues(cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        messengerHub.Publish(this, new KeepAliveStopMessage());
                        StartMainUnitPolling();
                    }
                    else
                    {
                        ClearAllItems();
                        foreach (NetworkItem networkItem in networkItems.OfType<NetworkItem>())
                        {
                            // Completed items keep their results. Pending or failed items are
                            // reset to "measuring" and measured again below.
                            if (networkItem.SyncStatus != NetworkItem.SyncStatusTypes.Completed)
                            {
                                networkItem.SyncIcon = "ic_schedule_gray";
                                networkItem.SyncStatus = NetworkItem.SyncStatusTypes.Pending;
                                networkItem.ASUText =  localizer["ASU_MEASURING"];
                            }
                        }
                        items.AddRange(networkItems.Select(item => item as IDeviceDiagnosticsItem));
                        ItemsUpdated.Invoke(this, EventArgs.Empty);
                        cancellationToken.ThrowIfCancellationRequested();
                        messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
                        await EnterTestMode(cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        await TrySetASUValues(cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        messengerHub.Publish(this, new KeepAliveStopMessage());
                        StartMainUnitPolling();
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                logger.LogError(e);
                listingNetworksLoadingDialog?.Dispose();
            }
            catch (Exception e)
            {
                logger.LogError(e);
                listingNetworksLoadingDialog?.Dispose();
                await userDialogs.AlertAsync(localizer["FAILED_TO_LIST_NETWORKS_DESCRIPTION"], localizer["FAILED_TO_LIST_NETWORKS_TITLE"],
                    localizer["OK"]);
            }
        }

        /// <summary>
        /// Reads the status every 1.5 s until bit 0b0001_0000 of byte 4 is set. The one-minute
        /// limit applies only to the delay, so a timeout throws there and comes back as false. Any
        /// other error, including a missing status reply, also returns false.
        /// </summary>
        private async Task<bool> HasGSMNetwork(CancellationToken cancellationToken)
        {
            try
            {
                var asuData = await FetchASUValue(cancellationToken);
                bool hasGSMNetwork = Convert.ToBoolean(asuData[4] & 0b0001_0000);
                gsmNetworkCts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                while (!hasGSMNetwork)
                {
                    asuData = await FetchASUValue(cancellationToken);
                    hasGSMNetwork = Convert.ToBoolean(asuData[4] & 0b0001_0000);
                    await Task.Delay(TimeSpan.FromMilliseconds(1500), gsmNetworkCts.Token);
                }

                return hasGSMNetwork;
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }

            return false;
        }

        /// <summary>
        /// Restarts polling for the network view. It cancels the old source, starts keep-alive,
        /// logs into test mode and then reads the status every 800 ms, discarding the replies, so
        /// items are not updated. The catch covers only starting the task, not errors inside it.
        /// </summary>
        public void StartMainUnitPolling()
        {
            try
            {
                mainUnitCancellationTokenSource?.Cancel();
                mainUnitCancellationTokenSource?.Dispose();
                mainUnitCancellationTokenSource = new CancellationTokenSource();
                Task.Run(async () =>
                {
                    messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
                    await EnterTestMode(mainUnitCancellationTokenSource.Token);
                    while (!mainUnitCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        await FetchASUValue(mainUnitCancellationTokenSource.Token);
                        await Task.Delay(StatusUpdatePollPeriod, mainUnitCancellationTokenSource.Token);
                    }
                }, mainUnitCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                logger.LogDebug(e);
            }
        }


        /// <summary>
        /// Accepts only a reply whose byte 0 is 0xc2 and byte 2 is 30; any other reply, or a status
        /// other than done, throws. On done, byte 4 is the operator count. After the operators are
        /// fetched, the list is replaced by networkItems and the loading dialog closes.
        /// </summary>
        private async Task TryPopulateNetworkList(SerialDataCommand command, CancellationToken cancellationToken)
        {
            var response = command.Response.ReceivedMessage.Data;
            if (response[0] == 0xc2 && response[2] == 30)
            {
                var status = (SL6PlusCommands.FetchNetworkOperatorsStatus) response[3];
                switch (status)
                {
                    case SL6PlusCommands.FetchNetworkOperatorsStatus.FetchNetworkOperatorsDone:
                        var numOfOperators = response[4];
                        logger.LogDebug($"Found {numOfOperators} network operators");
                        logger.LogDebug("Trying to populate network operating data...");
                        await TryPopulateNetworkData(numOfOperators, cancellationToken);
                        ClearAllItems();
                        items.AddRange(networkItems.Select(item => item as IDeviceDiagnosticsItem));
                        ItemsUpdated.Invoke(this, EventArgs.Empty);
                        listingNetworksLoadingDialog?.Dispose();
                        logger.LogDebug($"Network listing complete");
                        break;
                    case SL6PlusCommands.FetchNetworkOperatorsStatus.FailedToFetchNetworkOperators:
                        throw new Exception("Failed to fetch network operators");
                    default:
                        throw new Exception("Unknown fetch network operators status");
                }
            }
            else
            {
                throw new Exception("Unknown SL6 command or sub command");
            }
        }

        /// <summary>
        /// Requests operator indexes 0 to count-1. Each network found is inserted at the front, so
        /// three operators end up in the order 2, 1, 0, followed by the refetch action added
        /// earlier. Indexes with any other status are skipped. An exception stops the loop and is
        /// logged, keeping the networks found so far.
        /// </summary>
        private async Task TryPopulateNetworkData(byte numOfOperators, CancellationToken cancellationToken)
        {
            try
            {
                for (int i = 0; i < numOfOperators; i++)
                {
                    var data = new List<byte> {0x1F, (byte) i};
                    var cmd = SL6PlusCommands.FetchNetworkInfo(data.ToArray());
                    await comIf.SendReceive(cmd, cancellationToken);
                    var response = cmd.Response.ReceivedMessage.Data;
                    if (response[0] == 0xc2 && response[2] == 31)
                    {
                        var networkDataStatus = (SL6PlusCommands.FetchNetworkDataStatus) response[3];
                        switch (networkDataStatus)
                        {
                            case SL6PlusCommands.FetchNetworkDataStatus.NetworkFound:
                                logger.LogDebug($"Network data found for index: {i}");
                                var operatorname = TryGetNetworkOperatorName(response);
                                var networkId = TryGetNetworkId(response);
                                var networkTypes = TryGeteNetworkTypes(response);
                                var networkType = string.Empty;
                                if (networkTypes != null)
                                {
                                    networkType = string.Join(", ", networkTypes);
                                }

                                logger.LogDebug("Network found: " + operatorname + " (" + networkType + ")\n" +
                                                networkId);
                                var networkItem = new NetworkItem("LIST_AVAILABLE_NETWORKS_LABEL_NAME",
                                    operatorname + " (" + networkType + ")", localizer["ASU_MEASURING"],
                                    "ic_schedule_gray",
                                    "ic_aerial", response);
                                networkItems.Insert(0, networkItem);
                                break;
                            case SL6PlusCommands.FetchNetworkDataStatus.FailedToFindNetwork:
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        /// <summary>
        /// Forces a fresh fetch by clearing the cache, so TryListAvailableNetworks takes its
        /// first-visit path.
        /// </summary>
        private async Task TryListAvailableNetworksAgain(CancellationToken cancellationToken)
        {
            if (!comIf.IsPhony)
            {
                StopMainUnitPolling();
            }

            networkItems = null;
            ItemsUpdated.Invoke(this, EventArgs.Empty);
            await TryListAvailableNetworks(cancellationToken);
            listingNetworksLoadingDialog?.Dispose();
        }

        /// <summary>
        /// Measures the networks one at a time, in list order. Completed items are skipped, so a
        /// repeat visit only retries pending or failed ones.
        /// </summary>
        private async Task TrySetASUValues(CancellationToken cancellationToken)
        {
            var networkItemsList = networkItems.OfType<NetworkItem>().ToList();
            foreach (var networkItem in networkItemsList)
            {
                if (networkItem.SyncStatus != NetworkItem.SyncStatusTypes.Completed)
                {
                    await TrySetASUData(networkItem, cancellationToken);
                }
            }
        }

        /// <summary>
        /// For each network id it selects the network, waits up to a minute for GSM, pauses 1.5 s,
        /// then takes five readings 1.5 s apart and appends their average. A failing id marks the
        /// whole item Failed, but the remaining ids are still measured. For example, levels of 51,
        /// 51, 54, 54 and 57 average to 267 / 5 = 53 %.
        /// </summary>
        private async Task TrySetASUData(NetworkItem item, CancellationToken cancellationToken)
        {
            List<string> networkTypes = TryGeteNetworkTypes(item.Data);
            string asuText = string.Empty;
            List<byte> networkIds = GetNetworkIdsData(item.Data);
            const string icon = "ic_autorenew_blue";
            const NetworkItem.SyncStatusTypes status = NetworkItem.SyncStatusTypes.Active;
            item.SyncIcon = icon;
            item.SyncStatus = status;
            bool failed = false;
            for (int i = 0; i < networkIds.Count; i++)
            {
                try
                {
                    await TrySelectNetwork(item, networkIds[i], cancellationToken);
                    var asu = await FetchASUValue(cancellationToken);
                    bool hasGSMNetwork = Convert.ToBoolean(asu[4] & 0b0001_0000);
                    gsmNetworkCts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                    while (!hasGSMNetwork)
                    {
                        asu = await FetchASUValue(cancellationToken);
                        hasGSMNetwork = Convert.ToBoolean(asu[4] & 0b0001_0000);
                        await Task.Delay(TimeSpan.FromMilliseconds(1500), gsmNetworkCts.Token);
                    }
                        
                    await Task.Delay(TimeSpan.FromMilliseconds(1500), cancellationToken);
                    byte statusThreeTotal = 0;
                    int asuLevelTotal = 0;
                    for (int a = 0; a < 5; a++)
                    {
                        asu = await FetchASUValue(cancellationToken);
                        var asuAndStatus = GetASUAndStatus(asu);
                        statusThreeTotal += asuAndStatus.Item1;
                        asuLevelTotal += asuAndStatus.Item2;
                        await Task.Delay(TimeSpan.FromMilliseconds(1500), cancellationToken);
                    }
                    // Integer division truncates both averages. Each line is labelled with the
                    // type at the same index as the id, since ids and types come from the same
                    // pairs.
                    asuText = asuText +  $"{localizer["ASU"]} ({networkTypes[i]}): {statusThreeTotal / 5} ({asuLevelTotal / 5}%)\n";
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                    asuText = asuText + localizer["ASU"] + " (" + networkTypes[i] + ")" + ": " +
                              localizer["ASU_ERROR_GETTING_VALUE"] + "\n";
                    failed = true;
                }
            }
            item.SyncIcon = failed ? "ic_off_cross_red" : "ic_done_green";
            item.SyncStatus = failed ? NetworkItem.SyncStatusTypes.Failed : NetworkItem.SyncStatusTypes.Completed;
            item.ASUText = asuText;
        }

        /// <summary>
        /// Returns the raw status bytes, or null when no reply arrived. It throws when byte 1 is
        /// below 4.
        /// </summary>
        private async Task<List<byte>> FetchASUValue(CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.ReadMainUnitStatus();
            await comIf.SendReceive(cmd, cancellationToken);
            if (cmd.Response != null)
            {
                var message = cmd.Response.ReceivedMessage ?? throw new ArgumentNullException(nameof(cmd.Response.ReceivedMessage));
                if (message.Data[1] < 4)
                {
                    throw new ArgumentOutOfRangeException(nameof(message),
                        $"Expected a message length of 4, actual: {message.Data[1]}");
                }
                return message.Data;
            }
            return null;
        }


        /// <summary>
        /// Applies the same scaling as the ASU item and returns both the raw ASU and the
        /// percentage.
        /// </summary>
        private Tuple<byte, int> GetASUAndStatus(List<byte> data)
        {
            byte asu = data[5];
            int asuLevel = 0;
            switch (asu)
            {
                case 99:
                case 0xFF:
                    break;
                default:
                    if (asu < 30)
                    {
                        asuLevel = (int)(asu * 3.4f);
                    }
                    else
                    {
                        asuLevel = 100;
                    }
                    break;
            }
            return new Tuple<byte, int>(asu, asuLevel);
        }


        /// <summary>
        /// The payload is 0x20, 0x01, the network id, the operator name bytes and a trailing 0. A
        /// reply with byte 3 equal to 0 is a failure and throws. On a phony link no command is
        /// sent; it waits 1 s and marks the item Completed.
        /// </summary>
        private async Task TrySelectNetwork(NetworkItem networkItem, byte networkId, CancellationToken cancellationToken)
        {
            
            List<byte> response = null;
            if (comIf.IsPhony) {
                await Task.Delay(1000);
                SetItemSyncStatus(networkItem);
            }
            else
            {
                var data = networkItem.Data;
                var d = new List<byte> { 0x20, 0x01, networkId };
                d.AddRange(TryGetNetworkOperatorData(networkItem.Data));
                d.Add(0);
                var cmd = SL6PlusCommands.SelectNetwork(d.ToArray());
                await comIf.SendReceive(cmd, cancellationToken);
                response = cmd.Response.ReceivedMessage.Data;
            }
            if (response != null)
            {
                if (response[3] == 0x00)
                {
                    logger.LogDebug("Failed to select network with id: " + networkItem.Name + "ID: " + networkId);
                    throw new Exception("Failed to select network with id: " + networkItem.Name + "ID: " + networkId);
                }

                logger.LogDebug("Network selected with id: " + networkItem.Name + "ID: " + networkId);
            }
        }

        /// <summary>
        /// Clears the sync icon of every cached network, then marks the given one Completed. It
        /// does nothing if that item isn't in the cache.
        /// </summary>
        private void SetItemSyncStatus(NetworkItem networkItem)
        {
            var index = networkItems.IndexOf(networkItem);
            if (index >= 0)
            {
                networkItems.ForEach(item =>
                {
                    if (item is NetworkItem networkitem)
                        networkitem.SyncIcon = null;
                });
                networkItem.SyncIcon = "ic_done_green";
                networkItem.SyncStatus = NetworkItem.SyncStatusTypes.Completed;
            }
        }

        /// <summary>
        /// The operator name runs from index 4 up to, but not including, the first zero byte. If
        /// byte 4 is already zero, the array is empty.
        /// </summary>
        private byte[] TryGetNetworkOperatorData(List<byte> data)
        {
            try
            {
                return data.Skip(4).TakeWhile(item => item != 0x00).ToArray();
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }

            return null;
        }

        /// <summary>
        /// Decodes exactly those name bytes as UTF-8, and falls back to the localized UNKNOWN text
        /// if decoding throws.
        /// </summary>
        private string TryGetNetworkOperatorName(List<byte> data)
        {
            string networkName = localizer["UNKNOWN"];
            try
            {
                networkName =
                    Encoding.UTF8.GetString(data.ToArray(), 4, TryGetNetworkOperatorData(data).Length);
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }

            return networkName;
        }

        /// <summary>
        /// After the name's zero terminator, the reply holds (id, type) byte pairs, and the ids sit
        /// at even positions. A tail of [5, 2, 7, 3] gives ids 5 and 7; a trailing unpaired byte is
        /// dropped by the bounds check.
        /// </summary>
        private List<byte> GetNetworkIdsData(List<byte> data)
        {
            var data2 = data.Skip(4).SkipWhile(item => item != 0x00).Skip(1).ToArray();
            var networkIds = new List<byte>();
            for (int i = 0; i < data2.Length; i += 2)
            {
                if (i <= data2.Length - 2)
                {
                    networkIds.Add(data2[i]);
                }
            }

            return networkIds;
        }

        private string TryGetNetworkId(List<byte> data)
        {
            string networkIds = localizer["UNKNOWN"];
            try
            {
                networkIds =
                    string.Join(", ", GetNetworkIdsData(data));
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }

            return networkIds;
        }

        /// <summary>
        /// Reads the odd positions of the same tail, so [5, 2, 7, 3] gives type codes 2 and 3, each
        /// mapped to a localized name. The indexes match those from GetNetworkIdsData. It returns
        /// null on error.
        /// </summary>
        private List<string> TryGeteNetworkTypes(List<byte> data)
        {
            try
            {
                var data2 = data.Skip(4).SkipWhile(item => item != 0x00).Skip(1).ToArray();
                var data3 = data2.Skip(1).ToArray();
                var networkTypes = new List<string>();
                for (int i = 0; i < data3.Length; i += 2)
                {
                    if (i <= data3.Length - 2)
                    {
                        networkTypes.Add(localizer[((SL6PlusCommands.ReadNetworkTypeResults) data3[i])
                            .GetDisplayKey()]);
                    }
                }

                return networkTypes;
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }

            return null;
        }

        private string GetRandomDummyOperator()
        {
            var r = new Random();
            var index = r.Next(0, dummyOperators.Length - 1);
            return dummyOperators[index];
        }

        private string GetRandomDummyNetworkType()
        {
            var r = new Random();
            var index = r.Next(0, dummyNetworkTypes.Length - 1);
            return dummyNetworkTypes[index];
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so these give percentages from 1 to 99 and ASU
        /// values from 1 to 49.
        /// </summary>
        private int GetRandomASUPercentage()
        {
            var r = new Random();
            return r.Next(1, 100);
        }

        private int GetRandomASUValue()
        {
            var r = new Random();
            return r.Next(1, 50);
        }

        /// <summary>
        /// Builds five random offline networks already marked done, adds the refetch action last,
        /// and replaces the list with them.
        /// </summary>
        private void AddDummyNetworks()
        {
            networkItems = new List<object>();
            for (int i = 0; i < 5; i++)
            {
                var networkItem = new NetworkItem("LIST_AVAILABLE_NETWORKS_LABEL_NAME",
                    GetRandomDummyOperator() + " (" + GetRandomDummyNetworkType() + ")",
                    string.Format("{0} ({1}): {2} ({3}%)\n", localizer["ASU"], GetRandomDummyNetworkType(),
                        GetRandomASUValue(), GetRandomASUPercentage()), "ic_done_green",
                    "ic_aerial", null);
                networkItems.Add(networkItem);
            }

            var refetchAction = new ActionItem("LIST_AVAILABLE_NETWORKS_ACTION_NAME",
                "[LIST_AVAILABLE_NETWORKS_ACTION_NAME]",
                new CancellableNetworkItemProvider(TryListAvailableNetworksAgain));
            networkItems.Add(refetchAction);
            ClearAllItems();
            items.AddRange(networkItems.Select(item => item as IDeviceDiagnosticsItem));
            ItemsUpdated.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Formats a localized label with a count, e.g. the SUCCESSFUL text followed by ": 3".
        /// </summary>
        private string BusTestMessage(string localizerKey, int value)
        {
            return $"{localizer[localizerKey]}: {value}";
        }

        /// <summary>
        /// Builds the station view. The bus-test items are recreated and bound to the current
        /// station's address, so the test targets this station. Output items send their commands
        /// through OutputVoiceStationMessageProvider with that address.
        /// </summary>
        private List<object> GetVoiceStationItems()
        {
            successTextItem = new TextItem("SUCCESSFUL", BusTestMessage("SUCCESSFUL", 0));
            timeoutTextItem = new TextItem("TIMEOUT", BusTestMessage("TIMEOUT", 0));
            errorTextItem = new TextItem("ERROR", BusTestMessage("ERROR", 0));
            busTestItem = new ActionItem("BUS_TEST", "[BUS_TEST]",
                new ActionItemProvider(currentVoiceStation.Address, StartBusTest));
            stopBusTestItem = new ActionItem("STOP_BUS_TEST", "[STOP_BUS_TEST]", false,
                new CancellableActionItemProvider(StopBusTestAndStartPolling));
            var items = new List<object>
            {
                new HeaderItem($"{currentVoiceStation.Address}: {currentVoiceStation.SerialNumber}, FW {currentVoiceStation.FirmwareVersion}"),
                new InputItem("[EMG_INPUT]", "ic_input", 0x01, 4),
                new InputItem("[AUX_INPUT]", "ic_input", 0x02, 4),
                new OutputItem("[PICTOGRAM_YELLOW]", "ic_pictogram_bell", 0x04, 4, 0,
                    new OutputVoiceStationMessageProvider(currentVoiceStation.Address), comIf),
                new OutputItem("[PICTOGRAM_GREEN]", "ic_pictogram_com", 0x08, 4, 1,
                    new OutputVoiceStationMessageProvider(currentVoiceStation.Address), comIf),
                new OutputItem("[OUTPUT] 1", "ic_output", 0x10, 4, 2,
                    new OutputVoiceStationMessageProvider(currentVoiceStation.Address), comIf),
                new OutputItem("[OUTPUT] 2", "ic_output", 0x20, 4, 3,
                    new OutputVoiceStationMessageProvider(currentVoiceStation.Address), comIf),
                new OutputItem("[EMERGENCY_LIGHT]", "ic_highlight", 0x40, 4, 4,
                    new OutputVoiceStationMessageProvider(currentVoiceStation.Address), comIf),
                new ActionItem("[MIC_SPEAKER_CHECK]",
                    new CancellableActionVsIdItemProvider(currentVoiceStation.Address, MicSpeakerCheck)),
                new HeaderItem("[BUS_TEST]"),
                successTextItem,
                timeoutTextItem,
                errorTextItem,
                busTestItem,
                stopBusTestItem
            };
            return items;
        }
        
        /// <summary>
        /// A non-zero byte 3 means the read failed. Its state is logged by name and a
        /// NonCriticalException is thrown. Otherwise every item updates from the message.
        /// </summary>
        private void ParseBusUnitStatusResponse(SlProtocolMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException();
            }

            if (message.Data[3] != 0)
            {
                logger.LogDebug($"ParseBusUnitStatusResponse state: {(SL6PlusCommands.ReadBusUnitStatusx) message.Data[3]}");
                throw new NonCriticalException("Device failed to read bus unit status");
            }

            var state1 = (SL6PlusCommands.VoiceStatusByte1) message.Data[4];
            logger.LogDebug($"status 1, value {state1}");

            items.ForEach(item => item.OnValueUpdated(message));
        }

        /// <summary>
        /// Stops the main poll and any earlier station poll, swaps in the station's items and
        /// starts its poll with a fresh token. currentVoiceStation is set first because the new
        /// items read its address.
        /// </summary>
        private void ShowVoiceStationList(VoiceStationInfo vs)
        {
            voiceStationUpdateTaskCts?.Cancel();
            voiceStationUpdateTaskCts?.Dispose();
            voiceStationUpdateTaskCts = new CancellationTokenSource();
            var voiceStationToken = voiceStationUpdateTaskCts.Token;

            currentVoiceStation = vs;
            mainUnitCancellationTokenSource?.Cancel();
            ClearAllItems();
            GetVoiceStationItems().ForEach(item => items.Add(item as IDeviceDiagnosticsItem));
            ItemsUpdated.Invoke(this, EventArgs.Empty);
            StartVoiceStationStatusPoll(voiceStationToken);
        }

        /// <summary>
        /// Reads one station's status and parses it. A missing reply or message is ignored.
        /// </summary>
        public async Task GetVoiceStationStatus(int vsId, CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.ReadBusUnitStatus((SL6PlusCommands.BusUnits) vsId);
            await comIf.SendReceive(cmd, cancellationToken);
            if (cmd.Response != null && cmd.Response.ReceivedMessage != null)
            {
                ParseBusUnitStatusResponse(cmd.Response.ReceivedMessage);
            }
        }

        /// <summary>
        /// A phony link shows OK straight away. Otherwise the result in byte 3 is shown. Other
        /// errors appear as an alert, and cancellation ends silently.
        /// </summary>
        public async Task MicSpeakerCheck(int vsId, CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
            {
                await userDialogs.AlertAsync(localizer["OK"], localizer["TEST_RESULT"]);
                return;
            }

            try
            {
                using (userDialogs.Loading())
                {
                    var cmd = SL6PlusCommands.MicSpeakerCheck((SL6PlusCommands.BusUnits) vsId);
                    await comIf.SendReceive(cmd, cancellationToken);
                    var result = (SL6PlusCommands.BusUnitMicSpeakerCheckResult) cmd.Response.ReceivedMessage.Data[3];
                    await userDialogs.AlertAsync(localizer[result.GetDisplayKey()], localizer["TEST_RESULT"]);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.LogError(e);
                await userDialogs.AlertAsync(e.Message, localizer["COMMUNICATION_ERROR"]);
            }
        }

        /// <summary>
        /// Returns null when no unit answers at the address, and the scan skips that address.
        /// </summary>
        public async Task<VoiceStationInfo>
            GetVoiceStationInfo(int vsId, CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.ReadBusUnitInfo((SL6PlusCommands.BusUnits) vsId);
            await comIf.SendReceive(cmd, cancellationToken);
            var response = cmd.GetResponse();
            if (!response.UnitFound)
            {
                return null;
            }

            var vsInfo = new VoiceStationInfo
            {
                FirmwareVersion = response.FirmwareVersion,
                HardwareVersion = response.HardwareVersion,
                ModelId = response.ModelId,
                SerialNumber = response.SerialNumber,
                Status = response.Status,
                Address = vsId
            };

            return vsInfo;
        }

        /// <summary>
        /// A reply missing at any level gives -1, cast to the result type.
        /// </summary>
        public async Task<SL6PlusCommands.BusUnitComTestResult>
            VoiceStationComTest(int vsId, CancellationToken cancellationToken)
        {
            var cmd = SL6PlusCommands.BusUnitComTest((SL6PlusCommands.BusUnits) vsId);
            await comIf.SendReceive(cmd, cancellationToken);
            return (SL6PlusCommands.BusUnitComTestResult) (cmd?.Response?.ReceivedMessage?[3] ?? -1);
        }


        /// <summary>
        /// Starts a continuous bus test for vsId. It stops the station poll and any earlier test,
        /// swaps in a new token, enables the stop button and disables the start button. The loop
        /// updates three counters every 200 ms, which restart at 0 on each start. The method
        /// returns at once while the loop runs until StopBusTest.
        /// </summary>
        private Task StartBusTest(int vsId)
        {
            voiceStationUpdateTaskCts?.Cancel();
            voiceStationUpdateTaskCts?.Dispose();
            // Left null so StopBusTestAndStartPolling creates a fresh source when polling resumes.
            voiceStationUpdateTaskCts = null;
            StopBusTest();
            voiceStationBusTestCts.Dispose();
            voiceStationBusTestCts = new CancellationTokenSource();
            var voiceStationToken = voiceStationBusTestCts.Token;
            SetBusTestEnabled(true, false);
            Task.Run(async () =>
            {
                try
                {
                    int okItems = 0;
                    int timeouts = 0;
                    int errors = 0;
                    while (!voiceStationToken.IsCancellationRequested)
                    {
                        var cmdResult = await VoiceStationComTest(vsId, voiceStationToken);
                        switch (cmdResult)
                        {
                            case SL6PlusCommands.BusUnitComTestResult.Ok:
                                okItems++;
                                break;
                            case SL6PlusCommands.BusUnitComTestResult.Error:
                                errors++;
                                break;
                            case SL6PlusCommands.BusUnitComTestResult.Timeout:
                                timeouts++;
                                break;
                        }

                        successTextItem.Name = BusTestMessage("SUCCESSFUL", okItems);
                        timeoutTextItem.Name = BusTestMessage("TIMEOUT", timeouts);
                        errorTextItem.Name = BusTestMessage("ERROR", errors);
                        await Task.Delay(BusComTestPollPeriod, voiceStationToken);
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (CharacteristicReadException)
                {
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                    await userDialogs.AlertAsync(e.Message, localizer["COMMUNICATION_ERROR"]);
                }
            }, voiceStationToken);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Cancels the running test and re-enables the start button.
        /// </summary>
        private void StopBusTest()
        {
            voiceStationBusTestCts.Cancel();
            SetBusTestEnabled(false, true);
        }

        /// <summary>
        /// The stop button's flag comes first, before the start button's.
        /// </summary>
        private void SetBusTestEnabled(bool stopBusTestAction, bool busTestAction)
        {
            busTestItem?.OnEnabledUpdated(busTestAction);
            stopBusTestItem?.OnEnabledUpdated(stopBusTestAction);
        }

        /// <summary>
        /// In the station view it stops the test and restarts the station status poll. In the main
        /// view it only stops the test.
        /// </summary>
        private Task StopBusTestAndStartPolling(CancellationToken token)
        {
            StopBusTest();
            if (!isShowingVoiceStation)
            {
                return Task.FromResult(true);
            }
            voiceStationUpdateTaskCts = new CancellationTokenSource();
            var voiceStationToken = voiceStationUpdateTaskCts.Token;
            StartVoiceStationStatusPoll(voiceStationToken);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Throws before starting if no station is selected. Each round takes the mutex, reads the
        /// status, releases the mutex and waits 800 ms. Any error other than cancellation or a
        /// characteristic read failure ends the poll and shows an alert.
        /// </summary>
        private void StartVoiceStationStatusPoll(CancellationToken cancellationToken)
        {
            if (currentVoiceStation == null)
            {
                throw new NullReferenceException($"{nameof(currentVoiceStation)} cannot be null");
            }
            
            Task.Run(async () =>
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        await mutex.WaitAsync(cancellationToken);
                        try
                        {
                            await GetVoiceStationStatus(currentVoiceStation.Address, cancellationToken);
                        }
                        finally
                        {
                            mutex.Release();
                        }
                        
                        await Task.Delay(StatusUpdatePollPeriod, cancellationToken);
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (CharacteristicReadException)
                {
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                    await userDialogs.AlertAsync(e.Message, localizer["COMMUNICATION_ERROR"]);
                }
            }, cancellationToken);
        }
        
        
        
        #region NestedTypes

        /// <summary>
        /// Turns an output id into a main-unit output control command.
        /// </summary>
        class OutputMessageProvider : ISetOutputMessageProvider
        {
            public SerialDataCommand CreateSetOutputMessage(int outputId, bool value)
            {
                return SL6PlusCommands.MainUnitOutputControl(
                    (SL6PlusCommands.TestFunctionOutputs) outputId, value);
            }
        }

        /// <summary>
        /// VsId is fixed at construction, so output commands go to the station that was shown when
        /// the list was built.
        /// </summary>
        class OutputVoiceStationMessageProvider : ISetOutputMessageProvider
        {
            public int VsId;

            public OutputVoiceStationMessageProvider(int vsId)
            {
                VsId = vsId;
            }

            public SerialDataCommand CreateSetOutputMessage(int outputId, bool value)
            {
                return SL6PlusCommands.VoiceStationOutputControl((SL6PlusCommands.BusUnits) VsId,
                    (SL6PlusCommands.VoiceStationTestFunctionOutput) outputId, value);
            }
        }

        /// <summary>
        /// Only the PerformAction overload that matches the constructor used has a delegate to
        /// call. Unlike the providers below, it lets cancellation propagate.
        /// </summary>
        class CancellableNetworkItemProvider: IActionItemProvider
        {
            private Func<CancellationToken, Task> func;
            private Func<NetworkItem, CancellationToken, Task> funcData;

            public CancellableNetworkItemProvider(Func<CancellationToken, Task> func)
            {
                this.func = func;
            }
            
            public CancellableNetworkItemProvider(Func<NetworkItem, CancellationToken, Task> funcData)
            {
                this.funcData = funcData;
            }

            public async Task PerformAction(CancellationToken cancellationToken)
            {
                await func.Invoke(cancellationToken);
            }
            
            public async Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken)
            {
                await funcData.Invoke(networkItem, cancellationToken);
            }
        }

        /// <summary>
        /// Swallows TaskCanceledException, and its NetworkItem overload does nothing.
        /// </summary>
        class CancellableActionItemProvider : IActionItemProvider
        {
            private Func<CancellationToken, Task> func;

            public CancellableActionItemProvider(Func<CancellationToken, Task> func)
            {
                this.func = func;
            }

            public async Task PerformAction(CancellationToken cancellationToken)
            {
                try
                {
                    await func.Invoke(cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }
            }
            
            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken)
            {
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Binds a station address, so the delegate always receives the address captured when the
        /// item was built.
        /// </summary>
        class CancellableActionVsIdItemProvider : IActionItemProvider
        {
            private int vsId;
            private Func<int, CancellationToken, Task> func;

            public CancellableActionVsIdItemProvider(int vsId, Func<int, CancellationToken, Task> func)
            {
                this.vsId = vsId;
                this.func = func;
            }

            public async Task PerformAction(CancellationToken cancellationToken)
            {
                try
                {
                    await func.Invoke(vsId, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }
            }
            
            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken)
            {
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Ignores the token and passes the bound vsId, e.g. 1 for the bus test in the main view.
        /// </summary>
        class ActionItemProvider : IActionItemProvider
        {
            private int vsId;
            private Func<int, Task> func;

            public ActionItemProvider(int vsId, Func<int, Task> func)
            {
                this.vsId = vsId;
                this.func = func;
            }

            public async Task PerformAction(CancellationToken cancellationToken)
            {
                try
                {
                    await func.Invoke(vsId);
                }
                catch (TaskCanceledException)
                {
                }
            }
            
            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken)
            {
                return Task.FromResult(true);
            }
        }

        #endregion NestedTypes
    }
}
