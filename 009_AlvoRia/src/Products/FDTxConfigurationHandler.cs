/*
 * Configures a family of display devices that run in either CANopen or SPC operation mode, keeping
 * which settings are shown, editable and valid in step with the device's current values.
 * SetupParameters builds a table from source controls to dependent items and their availability
 * callbacks, then hooks that table to the controls' fixed-value events. Changed-by-user handlers
 * rewrite SPC input maps, renumber floor labels and sounds, and re-enter configuration mode after
 * a mode switch. Factory default runs a firmware-specific sequence of reset writes and mode
 * switches, then rereads every parameter. The comingFromDefault flag tells the operation-mode
 * handler to skip its own re-entry.
 */
#define TRACE
#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.IndexFilePicker.Models.Serializables;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.ModeHandler;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.IndexFilePicker.Models.Serializables;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Configuration;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using AlvoRia.ViewModels.Extensions.PasswordPrompt;
using File = ValviMex.IndexFilePicker.Models.Serializables.File;

namespace AlvoRia.Products
{
    /// <summary>
    /// Registers this handler as the ConfigurationHandler for six device types. The same six types
    /// are the keys of InputDict, which is looked up by the exact runtime type of Device. A device
    /// type added here without an InputDict entry makes RewriteInputMap and SetupInputMapShow throw
    /// KeyNotFoundException.
    /// </summary>
    [ContextResolution(typeof(Configuration.ConfigurationHandler), typeof(FDT4))]
    [ContextResolution(typeof(Configuration.ConfigurationHandler), typeof(FDT5))]
    [ContextResolution(typeof(Configuration.ConfigurationHandler), typeof(FDT7))]
    [ContextResolution(typeof(Configuration.ConfigurationHandler), typeof(FDT4Octans))]
    [ContextResolution(typeof(Configuration.ConfigurationHandler), typeof(FDT5Octans))]
    [ContextResolution(typeof(Configuration.ConfigurationHandler), typeof(FDT7Octans))]
    public class FDTxConfigurationHandler : ConfigurationHandler
    {
        #region Parameter definitions

        /// <summary>
        /// CANopen floors run from 1 to 128. This range bounds the per-floor FLOOR_GROUP,
        /// TEXT_POSITION_INDICATOR and SPEECH_POSITION_INDICATOR loops. It is also the
        /// NumberOfFloors limit whenever the operation mode is not SPC.
        /// </summary>
        private static readonly uint CAN_OPEN_MIN_FLOOR = 1;
        private static readonly uint CAN_OPEN_MAX_FLOOR = 128;
        /// <summary>
        /// Upper bound of the SPC per-floor items (SPC_FLOOR_GROUP_n, SPC_FLOOR_TEXT_n and
        /// SPC_FLOOR_SOUND_INDEX_n). It is also the default MaxFloor of any SpcMainModeRules entry
        /// that does not set its own.
        /// </summary>
        private static readonly uint SPC_MAX_FLOOR = 32;

        private static readonly uint MIN_FLOOR = CAN_OPEN_MIN_FLOOR; // when CAN is the default, then we should use 1..128 as default
        private static readonly uint MAX_FLOOR = CAN_OPEN_MAX_FLOOR;

        /// <summary>
        /// OperationMode.Value is compared with these numbers and cast to and from this enum in
        /// both directions, so they have to match the integers the device uses for OPERATION_MODE.
        /// Unknown (0) matches neither IsSpcMode nor IsCanOpenMode.
        /// </summary>
        public enum OperationModeType
        {
            Unknown = 0,
            CanOpen = 1,
            Spc = 2
        }

        public enum SPCUnitType
        {
            SYS = 8,
            CarOne = 9,
            CarTwo = 10
        }

        /// <summary>
        /// SpcMainMode.Value is cast to this enum and used as a key into SpcMainModeRulesDict. That
        /// dictionary has an entry for every member, 2 through 9. A device value outside that range
        /// makes each rules lookup throw KeyNotFoundException.
        /// </summary>
        public enum SpcMainModeType
        {
            Normal = 2,
            Decimal_1_8 = 3,
            Decimal_9_16 = 4,
            Binary = 5,
            Gray = 6,
            CANEncoder = 7,
            ExternalPositionCan = 8,
            ExternalPositionBle = 9
        }

        /// <summary>
        /// Only Customizable (0) is tested in this class. Choosing it shows the background and
        /// foreground colour controls and rereads them from the device; every other theme removes
        /// them.
        /// </summary>
        public enum DisplayThemeType
        {
            Customizable = 0,
            Black =  1,
            DarkGrey = 2,
            Blue = 3,
            LightGrey = 4,
            Steel = 5,
            While = 6,
            Gold = 7
        }

        /// <summary>
        /// These ids are const so that WriteParameter can switch on them. The same strings feed the
        /// Child lookups below, so renaming one changes both the lookup and the write routing.
        /// </summary>
        public const string SpcMainModeId = "SPC_MAIN_MODE";
        public const string OperationModeId = "OPERATION_MODE";
        /// <summary>
        /// Ids of the two trunk floor groups. The removal lists further down spell out the same
        /// strings as literals, so both places have to agree.
        /// </summary>
        public const string CanOpenFloorsGroupId = "FLOORS_GROUP";
        public const string SpcFloorsGroupId = "SPC_FLOORS_GROUP";
        #endregion Parameter definitions

        /// <summary>
        /// Typed accessors for the controls this handler reads and writes. Each accessor looks its
        /// control up by id when read, so the id strings are the only link to the configuration
        /// definition.
        /// </summary>
        public OptionsControl SpcMainMode => Child<OptionsControl>(SpcMainModeId);
        public OptionsControl OperationMode => Child<OptionsControl>(OperationModeId);
        public NumericControl CanFloorNumber => Child<NumericControl>("CAN_FLOOR_NUMBER");
        public NumericControl NumberOfFloors => Child<NumericControl>("NUMBER_OF_FLOORS");
        public GroupControl CanFloorsGroup => Child<GroupControl>(CanOpenFloorsGroupId);
        public GroupControl SpcFloorsGroup => Child<GroupControl>(SpcFloorsGroupId);
        public OptionsControl DisplayTheme => Child<OptionsControl>("DISPLAY_THEME");
        public BoolControl Binary0IsFirstFloor => Child<BoolControl>("BINARY_0_IS_FIRST_FLOOR");
        public OptionsControl DisplayLanguage => Child<OptionsControl>("DISPLAY_LANGUAGE");
        public NumericControl CanNodeId => Child<NumericControl>("CAN_NODE_ID");
        public OptionsControl SpcNodeId => Child<OptionsControl>("SPC_NODE_ID");
        /// <summary>
        /// Both flags read OperationMode.Value at the moment of the call. While the value is
        /// Unknown (0) both are false, so handlers that return early unless one of them is true do
        /// nothing in that state.
        /// </summary>
        private bool IsSpcMode => OperationMode.Value == (int)OperationModeType.Spc;
        private bool IsCanOpenMode => OperationMode.Value == (int)OperationModeType.CanOpen;
        /// <summary>
        /// Parameter id used only for the factory-default reset writes.
        /// ExecuteWriteParameterCommand recognises this id and gives its command a 5000 timeout
        /// override.
        /// </summary>
        private int resetParamId => 0x101101;

        /// <summary>
        /// Number of SPC_INPUT_MAP_n controls for each device type. FDT7 devices on firmware 2.9.14
        /// or later use 24 instead of this value, both in RewriteInputMap and in SetupInputMapShow.
        /// </summary>
        private Dictionary<Type, int> InputDict = new Dictionary<Type, int>()
        {
            { typeof(FDT4), 4 },
            { typeof(FDT5), 12 },
            { typeof(FDT7), 16 },
            { typeof(FDT4Octans), 4 },
            { typeof(FDT5Octans), 12 },
            { typeof(FDT7Octans), 16 },
        };


        /// <summary>
        /// Shared static list given to the Normal main-mode rules. With it, SPC_FLOORS_GROUP is
        /// disabled (not removed) while the SPC main mode is Normal.
        /// </summary>
        private static List<string> disabledCarGroups = new List<string> { "SPC_FLOORS_GROUP" };
        /// <summary>
        /// In CANopen mode, trunk groups whose id is in this list are marked Removed.
        /// SpcTrunkGroupsRemoved does the same in SPC mode, so each mode removes the floors group
        /// that belongs to the other mode.
        /// </summary>
        public List<string> CanOpenTrunkGroupsRemoved = new List<string> { "SPC_FLOORS_GROUP" };
        public List<string> SpcTrunkGroupsRemoved = new List<string>
        {
            "FLOORS_GROUP"
        };

        /// <summary>
        /// Per-main-mode limits and input-map behaviour. Any property a dictionary entry does not
        /// set keeps the default shown here: 1 to 32 floors, 10 default floors, every input map set
        /// to 0 and editable. CANEncoder, for instance, relies entirely on these defaults for its
        /// floor limits and input maps.
        /// </summary>
        private class SpcMainModeRules
        {
            public uint MinFloor { get; set; } = 1;
            public uint MaxFloor { get; set; } = SPC_MAX_FLOOR;
            public uint DefaultNumberOfFloors { get; set; } = 10;
            public List<string> DisabledTrunkGroups { get; set; }
            public bool IsBin0Enabled { get; set; }
            public bool IsGenerateArrowsEnabled { get; set; }
            /// <summary>
            /// Both delegates take the input-map control, its 1-based input number, the current
            /// number of floors and the BINARY_0_IS_FIRST_FLOOR value. RewriteInputMap and
            /// SetupInputMapShow are the places that call them.
            /// </summary>
            public Action<OptionsControl, int, uint, bool> SetInputMapEnabled { get; set; } = FDTxConfigurationHandler.InputMapEnabledAction_Default;
            public Action<OptionsControl, int, uint, bool> SetInputMapValue { get; set; } = FDTxConfigurationHandler.InputMapSetValueAction_Default;

            public void SetTrunkGroupEnabled(GroupControl group)
            {
                // A null DisabledTrunkGroups list enables every trunk group. Among the dictionary
                // entries, only Normal sets a list.
                group.Enabled = DisabledTrunkGroups == null || !DisabledTrunkGroups.Contains(group.Id);
            }
        }

        /// <summary>
        /// Worked example: in Decimal_9_16, NumberOfFloors is limited to 9..16 and falls back to 16
        /// when out of range. Binary and Gray share the same binary input-map actions. The entries
        /// without their own actions leave all input maps at 0 and editable.
        /// </summary>
        private readonly Dictionary<SpcMainModeType, SpcMainModeRules> SpcMainModeRulesDict = new Dictionary<SpcMainModeType, SpcMainModeRules>
        {
            {
                SpcMainModeType.Normal, new SpcMainModeRules
                {
                    MinFloor = 1,
                    MaxFloor = 1,
                    DefaultNumberOfFloors = 1,
                    DisabledTrunkGroups = disabledCarGroups
                }
            },
            {
                SpcMainModeType.Decimal_1_8, new SpcMainModeRules
                {
                    MinFloor = 1,
                    MaxFloor = 8,
                    DefaultNumberOfFloors = 8,
                    SetInputMapEnabled = InputMapEnabledAction_Decimal_1_8,
                    SetInputMapValue = InputMapSetValueAction_Decimal_1_8
                }
            },
            {
                SpcMainModeType.Decimal_9_16, new SpcMainModeRules
                {
                    MinFloor = 9,
                    MaxFloor = 16,
                    DefaultNumberOfFloors = 16,
                    SetInputMapEnabled = InputMapEnabledAction_Decimal_9_16,
                    SetInputMapValue = InputMapSetValueAction_Decimal_9_16
                }
            },
            {
                SpcMainModeType.Binary, new SpcMainModeRules
                {
                    SetInputMapEnabled = InputMapEnabledAction_Binary,
                    SetInputMapValue = InputMapSetValueAction_Binary,
                    IsBin0Enabled = true
                }
            },
            {
                SpcMainModeType.Gray, new SpcMainModeRules
                {
                    SetInputMapEnabled = InputMapEnabledAction_Binary,
                    SetInputMapValue = InputMapSetValueAction_Binary,
                    IsBin0Enabled = true
                }
            },
            {
                SpcMainModeType.CANEncoder, new SpcMainModeRules
                {
                    IsGenerateArrowsEnabled = true
                }
            },
            {
                SpcMainModeType.ExternalPositionCan, new SpcMainModeRules
                {
                    IsGenerateArrowsEnabled = true
                }
            },
            {
                SpcMainModeType.ExternalPositionBle, new SpcMainModeRules
                {
                    IsGenerateArrowsEnabled = true
                }
            }
        };

        /// <summary>
        /// Passes the common services to the base class and keeps the mode, login and idle services
        /// plus comIf. These are needed to leave and re-enter configuration mode after a mode
        /// change.
        /// </summary>
        public FDTxConfigurationHandler(
            IComIf comIf,
            DeviceConfigurationConfig config,
            IProduct device,
            IDeviceSoundIndexService soundIndexService,
            ILogger logger,
            IMessengerHub messengerHub,
            IChangeLogFileSystemCache changeLogFileSystemCache,
            IEConnectMobileClientApi eConnectApi,
            ILocalizer localizer,
            IFileSystemService fileSystemService,
            IUserService userService,
            IUserDialogs userDialogs,
            ISettingsService settingsService,
            IConfigModeService configModeService,
            ILoginModeService loginModeService,
            IIdleModeService idleModeService)
        : base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {
            // The parameter protocol is set to CANOpen unconditionally, in SPC operation mode as
            // well as in CANopen.
            base.ParameterProtocol = ParameterProtocols.CANOpen;
            this.configModeService = configModeService;
            this.loginModeService = loginModeService;
            this.userDialogs = userDialogs;
            this.idleModeService = idleModeService;
            this.comIf = comIf;
        }

        private IConfigModeService configModeService; // Service for attemting to enter configuration mode
        private ILoginModeService loginModeService; // Service for trying to log in, in order to enter configuration mode
        private IUserDialogs userDialogs; // Service for invoking messaging dialogs to and from user
        private IIdleModeService idleModeService;
        private IComIf comIf;
        /// <summary>
        /// Set to true around the OperationMode writes made by factory default and
        /// ChangeOperationMode, and cleared afterwards. While it is true, the OperationMode
        /// changed-by-user handler skips its exit and re-enter sequence and clears the flag itself.
        /// </summary>
        private bool comingFromDefault;

        /// <summary>
        /// Picks one of three sequences by product id and firmware version. FDT4, FDT5 and FDT7 on
        /// firmware 2.3 up to but excluding 2.10.0 take the first. Any of the six types on 2.10.0
        /// or later takes the second. Everything else, for example firmware 2.2, writes the XML
        /// defaults parameter by parameter.
        /// </summary>
        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            var productId = Device.DeviceInfo.ProductInfo.Id;
            var softwareVersion = Device.DeviceInfo.FirmwareVersion;
            StringControl? resetParamControl;
            // FDTx models with firemware version set to rev 2.3 or higher up to 2.10 do not respond the factory default for this version.
            if ((productId == FDT7.ID && softwareVersion >= new Version(2, 3) && softwareVersion < new Version(2, 10, 0))
                || (productId == FDT5.ID && softwareVersion >= new Version(2, 3) && softwareVersion < new Version(2, 10, 0))
                || (productId == FDT4.ID && softwareVersion >= new Version(2, 3) && softwareVersion < new Version(2, 10, 0)))
            {
                // A standalone StringControl for resetParamId carries the value "load", typed as a
                // CANopen unsigned 32-bit value. It is not in Configuration.Parameters, so the
                // later pending and failed passes in FactoryDefault never touch it.
                resetParamControl = new StringControl(resetParamId);
                resetParamControl.SetValue("load");
                resetParamControl.CANDataType = Services.DeviceConfiguration.Configuration.CANDataType.CO_UNSIGNED32;

                // Each operation mode is reset once and the device finishes in CANopen. From SPC
                // the order is: reset, switch to CANopen, reset. From CANopen it is: reset, switch
                // to SPC, reset, switch back to CANopen.
                if (IsSpcMode)
                {
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                    await ChangeOperationMode(OperationModeType.CanOpen, cancellationToken);
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                }
                else
                {
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                    await ChangeOperationMode(OperationModeType.Spc, cancellationToken);
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                    await ChangeOperationMode(OperationModeType.CanOpen, cancellationToken);
                }
            }
            else if (softwareVersion >= new Version(2, 10, 0) && (productId == FDT4.ID || productId == FDT5.ID || productId == FDT7.ID || productId == FDT4Octans.ID || productId == FDT5Octans.ID || productId == FDT7Octans.ID))
            {
                resetParamControl = new StringControl(resetParamId);
                resetParamControl.SetValue("load");
                resetParamControl.CANDataType = Services.DeviceConfiguration.Configuration.CANDataType.CO_UNSIGNED32;
                if (productId == FDT4.ID || productId == FDT5.ID || productId == FDT7.ID)
                {
                    // The reset is written in the current mode first. The switch and the second
                    // reset then ensure the target mode also receives the reset.
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                    await ChangeOperationMode(OperationModeType.CanOpen, cancellationToken);
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                }
                else if (productId == FDT4Octans.ID || productId == FDT5Octans.ID || productId == FDT7Octans.ID)
                {
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                    await ChangeOperationMode(OperationModeType.Spc, cancellationToken);
                    await WriteParameter(resetParamControl, cancellationToken, false, false);
                }
            }
            else
            {
                // Set all writable parameters to their factory defaults
                foreach (var parameter in Configuration.Parameters.Where(p => p.InitialReadOnly == false && p.Id != OperationModeId))
                {
                    // WriteDefaultXMLValue throws after three failed attempts. That ends this loop
                    // and the whole factory default, so later parameters are not written.
                    await WriteDefaultXMLValue(parameter, cancellationToken);
                }

                // Force factory default changes through ExecuteWriteCommand for can/spc changes
                comingFromDefault = true;
                await WriteDefaultXMLValue(OperationMode, cancellationToken);
                // Leaves and re-enters configuration mode, which includes a ten-second pause,
                // before the flag is cleared.
                await ReEnterConfigMode();
                comingFromDefault = false;
            }
        }

        /// <summary>
        /// Sets the mode locally, writes it with up to ten tries and re-enters configuration mode.
        /// The flag is raised for the whole span so that the changed-by-user handler for
        /// OperationMode skips its own re-entry if it runs.
        /// </summary>
        private async Task ChangeOperationMode(OperationModeType operationModeType, CancellationToken cancellationToken)
        {
            OperationMode.SetValue((int)operationModeType);
            comingFromDefault = true;
            // Calls WriteParameterWithRetry directly rather than the WriteParameter override, so
            // this internal switch shows no alert and no loading dialog.
            await WriteParameterWithRetry(OperationMode, false, false, cancellationToken);
            await ReEnterConfigMode();
            comingFromDefault = false;
        }

        /// <summary>
        /// Exits configuration mode, enters it again with a one-minute token and then pauses.
        /// EnterConfigurationMode reports failures in a dialog instead of throwing, so the caller
        /// carries on even when re-entry failed.
        /// </summary>
        private async Task ReEnterConfigMode()
        {
            await ExitConfigurationMode();
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            var token = cts.Token;
            await EnterConfigurationMode(token);
            // A fixed ten-second pause that is not tied to any token. Each mode change in the
            // factory-default sequences therefore takes at least this long.
            await Task.Delay(10000);
        }

        /// <summary>
        /// Runs under a loading dialog. It stops background reads, runs the factory-default
        /// command, marks every parameter Pending and reads all of them back. It then writes the
        /// XML default to anything still Pending or Failed, and finally calls OnFixed on every
        /// item.
        /// </summary>
        public override async Task FactoryDefault(CancellationToken cancellationToken, object param = null)
        {
            using (userDialogs.Loading(localizer["FACTORY_DEFAULT_LOADING_TITLE"], null, null, true))
            {
                // ignoreErrorDialog is held true while the reset writes run and set back to false
                // before the full read.
                ignoreErrorDialog = true;
                await StopBackgroundParameterReadFromDevice();
                await ExecuteFactoryDefaultCommand(cancellationToken, param);

                // Explicitly set all parameters to pending
                foreach (var parameter in Configuration.Parameters)
                {
                    // Marking everything Pending lets the filter after the read pick out the
                    // parameters the read could not refresh.
                    parameter.Synchronized = Synchronized.Pending;
                }

                // Read all parameters from device
                ignoreErrorDialog = false;
                // The previous token source is disposed and replaced, so the full read runs on a
                // fresh token.
                backgroundReadFromDeviceCancellectionTokenSource.Dispose();
                backgroundReadFromDeviceCancellectionTokenSource = new CancellationTokenSource();
                var token = backgroundReadFromDeviceCancellectionTokenSource.Token;
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
                await ReadAllParametersFromDevice(null, token, false);
#pragma warning restore CS8625 // Cannot convert null literal to non-nullable reference type.

                // Reset all parameters that are failed or still pending to their factory defaults
                foreach (var parameter in Configuration.Parameters.Where(p => p.Synchronized == Synchronized.Failed || p.Synchronized == Synchronized.Pending))
                {
                    await WriteDefaultXMLValue(parameter, cancellationToken);
                }

                // Runs once every value has settled. The availability callbacks in this handler
                // are registered through OnFixedSetup.
                foreach (var item in Configuration.Items)
                {
                    item.OnFixed();
                }
            }
        }

        /// <summary>
        /// Makes up to three attempts, each of which sets the value captured from XmlValue before
        /// writing. OperationMode and SpcMainMode go through WriteParameterWithRetry, so they can
        /// see up to 30 writes in total. After the last failure the most recent exception is
        /// wrapped and thrown.
        /// </summary>
        private async Task WriteDefaultXMLValue(ParameterBaseControl p, CancellationToken cancellationToken)
        {
            var value = p.XmlValue;
            var done = false;
            var innerException = default(Exception);
            var attempts = 3;
            while (!done && attempts > 0)
            {
                try
                {
                    p.SetValue(value);

                    if (p.Id == OperationModeId || p.Id == SpcMainModeId)
                    {
                        await WriteParameterWithRetry(p, false, false, cancellationToken);
                    }
                    else
                    {
                        await WriteParameter(p, cancellationToken, false, false);
                    }
                    done = true;
                }
                catch (Exception ex)
                {
                    innerException = ex;
                    // The type test is exact, so a subclass of StringControl is logged by the
                    // branch without SubTypeName.
                    if (p.GetType() == typeof(StringControl))
                    {
                        var sc = (StringControl)p;
                        logger.LogWarning(ex, $"{p.Id} Id: {p.ParameterId:X}, Index: {p.Index}, CanDataType:{p.CANDataType}, SubType:{sc.SubTypeName}, Value:\"{value}\"");
                    }
                    else
                    {
                        logger.LogWarning(ex, $"{p.Id} Id: {p.ParameterId:X}, Index: {p.Index}, CanDataType:{p.CANDataType}, Value:\"{value}\"");
                    }
                }
                --attempts;
            }

            if (!done)
            {
                throw new Exception("Failed to reset parameter " + p.Id, innerException);
            }
        }

        /// <summary>
        /// OperationMode first shows an alert the user has to dismiss, then retries the write under
        /// a loading dialog. SpcMainMode only gets the loading dialog. Every other id goes straight
        /// to the base write.
        /// </summary>
        public override async Task WriteParameter(ParameterBaseControl pbc, CancellationToken token, bool writeReadonly = false, bool showToast = true)
        {
            switch (pbc.Id)
            {
                case OperationModeId:
                    await userDialogs.AlertAsync(localizer["FDTX_CHANGING_OPERATION_MODE_ALERT_MESSAGE"], localizer["FDTX_CHANGING_OPERATION_MODE_ALERT_TITLE"], localizer["OK"]);
                    using (var progressDialog = userDialogs.Loading(localizer["FDTX_CHANGING_OPERATION_MODE_LOADING_TITLE"]))
                    {
                        await WriteParameterWithRetry(pbc, writeReadonly, showToast, token);
                    }

                    break;
                case SpcMainModeId:
                    using (var progressDialog = userDialogs.Loading(localizer["FDTX_CHANGING_MAIN_MODE_LOADING_TITLE"]))
                    {
                        await WriteParameterWithRetry(pbc, writeReadonly, showToast, token);
                    }
                    break;
                default:
                    await base.WriteParameter(pbc, token, writeReadonly, showToast);
                    break;
            }
        }

        /// <summary>
        /// Writes up to ten times and stops at the first Successful sync state. The waits after
        /// failures are 1000, 1100 and so on up to 1900 ms, 14.5 s in total when every attempt
        /// fails. It does not throw in that case; callers see the outcome only through
        /// Synchronized.
        /// </summary>
        private async Task WriteParameterWithRetry(ParameterBaseControl pbc, bool writeReadonly, bool showToast, CancellationToken token)
        {
            int retries = 10;
            for (int retryCount = 0; retryCount < retries; ++retryCount)
            {
                await base.WriteParameter(pbc, token, writeReadonly, showToast);
                if (pbc.Synchronized == Synchronized.Successful)
                {
                    break;
                }
                await Task.Delay(1000 + (100 * retryCount));
            }
        }

        /// <summary>
        /// Builds the write command and gives the reset parameter a 5000 timeout override. After
        /// the exchange, byte 3 of the received data has to be zero, otherwise the write is
        /// reported as a failure by throwing.
        /// </summary>
        protected override async Task ExecuteWriteParameterCommand(ParameterBaseControl pbc, CancellationToken token)
        {
            var command = NewWriteParameter(pbc);
            if (pbc.ParameterId == resetParamId)
            {
                command.TimeoutOverride = 5000;
            }
            await ComIf.SendReceive(command, token);

            if (command.Response.ReceivedMessage.Data[3] != 0)
            {
                throw new Exception("Failed to write parameter: " + pbc.Name);
            }
        }

        /// <summary>
        /// Default floor count for the current SPC main mode, for example 8 for Decimal_1_8. In
        /// CANopen mode it throws. In Unknown mode it still looks up the rules.
        /// </summary>
        uint DefaultNumberOfFloors
        {
            get
            {
                if (IsCanOpenMode)
                {
                    throw new Exception("Number of floors not valid for CanOpen");
                }

                return SpcMainModeRulesDict[(SpcMainModeType)SpcMainMode.Value].DefaultNumberOfFloors;
            }
        }

        /// <summary>
        /// Takes the floor number from the id. "SPC_FLOOR_TEXT_5" splits into SPC, FLOOR, TEXT, 5,
        /// and index 3 gives 5. "SPC_FLOOR_SOUND_INDEX_7" needs index 4 and gives 7. An item that
        /// is neither of these two types leaves the cast null and fails.
        /// </summary>
        uint GetSpcFloor(ConfigurationItem item)
        {
            return item is StringControl
                ? uint.Parse((item as StringControl).Id.Split('_')[3])
                : uint.Parse((item as SoundFileIndexControl).Id.Split('_')[4]);
        }

        /// <summary>
        /// "TEXT_POSITION_INDICATOR_12" splits into TEXT, POSITION, INDICATOR, 12, and index 3
        /// gives 12. The item has to be a StringControl.
        /// </summary>
        uint GetCanOpenFloor(ConfigurationItem item)
        {
            return uint.Parse((item as StringControl).Id.Split('_')[3]);
        }

        /// <summary>
        /// Binds one target item to a callback and a fixed argument array. Update simply calls the
        /// callback with both.
        /// </summary>
        class DependencySourceNode
        {
            public ConfigurationItem Target { get; private set; }
            Action<ConfigurationItem, object[]> _callback;
            readonly object[] _callbackArgs;

            public DependencySourceNode(
                ConfigurationItem target,
                Action<ConfigurationItem, object[]> callback,
                object[] callbackArgs)
            {
                Target = target;
                _callback = callback;
                _callbackArgs = callbackArgs;
            }

            public void Update()
            {
                _callback(Target, _callbackArgs);
            }
        }

        /// <summary>
        /// Maps each source control to the nodes to re-run when it changes. One target can sit
        /// under several sources, and several times under the same source.
        /// </summary>
        Dictionary<ConfigurationItem, List<DependencySourceNode>> dependencies =
            new Dictionary<ConfigurationItem, List<DependencySourceNode>>();

        /// <summary>
        /// A separate node is added under each source given. With OperationMode and CanFloorNumber
        /// as sources, a change in either one re-runs the callback for the target, and all those
        /// nodes share the same argument array.
        /// </summary>
        void AddDependency(
            ConfigurationItem target,
            Action<ConfigurationItem, object[]> callback,
            object[] callbackArgs,
            params ConfigurationItem[] sources)
        {
            foreach (var item in sources)
            {
                if (!dependencies.ContainsKey(item))
                {
                    dependencies[item] = new List<DependencySourceNode>();
                }
                dependencies[item].Add(new DependencySourceNode(target, callback, callbackArgs));
            }
        }

        /// <summary>
        /// Runs the nodes in registration order, so when two callbacks set the same target, the
        /// later registration decides. For an item never registered as a source it does nothing.
        /// </summary>
        void UpdateDependencies(ConfigurationItem src)
        {
            if (dependencies.ContainsKey(src))
            {
                foreach (var dep in dependencies[src])
                {
                    dep.Update();
                }
            }
        }

        /// <summary>
        /// Calls base setup first, then registers every dependency, then the Setup helpers, then
        /// the hooks. Any AddDependency call, including those inside SetupTheme, has to happen
        /// before the final ForEach or its source gets no hook. NumberOfFloors is hooked separately
        /// by SetupNumberOfFloorsDetermined.
        /// </summary>
        protected override void SetupParameters()
        {
            base.SetupParameters();

            // Set up NodeId dependencies
            void availableIfCanOpen(ConfigurationItem ci, object[] args)
            {
                // Shows the item, and every item nested in it when it is a group, only in CANopen
                // mode. The args are not read.
                UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.CanOpen, true);
            }

            // Set up line that is only available when we are a canopen car
            void availableIfCanOpenCar(ConfigurationItem ci, object[] args)
            {
                // In CANopen these car items are shown only when CAN_FLOOR_NUMBER is 0.
                UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.CanOpen && CanFloorNumber.Value == 0, true);
            }

            AddDependency(
                Child("CAN_NODE_ID"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(
                Child("CAN_OPEN_NON_STANDARD_HANDLING"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(
                Child("CAN_SELECTION_CALL_DELAY"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(
                Child("CAN_LIFT_NUMBER_MASK"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(
                Child("CAN_FLOOR_NUMBER"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(
                Child("CAN_CAR_DOOR_NUMBER_MASK"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("CAN_CAR_DISPLAY_SHOW_NEXT_STOP"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("CAN_CAR_DISPLAY_SHOW_ERROR_CODE"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("CAN_FLOOR_DISPLAY_SHOW_OOO"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("CAN_FLOOR_DISPLAY_SHOW_ERROR_CODE"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("ICONS_DETAILS"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("TEXTS_DETAILS"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("SOUND_MODE"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("INTERVALS_DEPENDENCIES"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("CAN_ACKNOWLEDGEMENT_SOUND"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("VIRTUAL_INPUTS"),
                availableIfCanOpen, null,
                OperationMode);
            AddDependency(Child("VIRTUAL_OUTPUTS"),
                availableIfCanOpen, null,
                OperationMode);

            // On firmware below 2.6, DISPLAY_SPECIALS gets no availability rule from this handler.
            if (Device.DeviceInfo.FirmwareVersion >= new Version(2, 6))
            {
                AddDependency(Child("DISPLAY_SPECIALS"),
                availableIfCanOpen, null,
                OperationMode);
            }

            // Registers 128 floors times three items under OperationMode. The {i} argument is
            // passed along, but availableIfCanOpen does not read it.
            for (uint i = CAN_OPEN_MIN_FLOOR; i <= CAN_OPEN_MAX_FLOOR; i++)
            {
                AddDependency(
                    Child($"FLOOR_GROUP_{i}"),
                    availableIfCanOpen, new object[] { i },
                    OperationMode);
                AddDependency(
                    Child($"TEXT_POSITION_INDICATOR_{i}"),
                    availableIfCanOpen, new object[] { i },
                    OperationMode);
                AddDependency(
                    Child($"SPEECH_POSITION_INDICATOR_{i}"),
                    availableIfCanOpen, new object[] { i },
                    OperationMode);
            }

            AddDependency(
                Child("CAR_DISPLAY_SHOW_DIRECTION_ARROWS"),
                availableIfCanOpenCar, null,
                OperationMode, CanFloorNumber);
            AddDependency(
                Child("CAR_DISPLAY_SHOW_ARROWS_ON_TOP"),
                availableIfCanOpenCar, null,
                OperationMode, CanFloorNumber);
            AddDependency(
                Child("CAR_DISPLAY_SHOW_DOOR_ANIMATION"),
                availableIfCanOpenCar, null,
                OperationMode, CanFloorNumber);
            // The opposite case to the car items: shown in CANopen only when CAN_FLOOR_NUMBER is
            // non-zero.
            AddDependency(
                Child("FLOOR_DISPLAY_SHOW_DIRECTION_ARROWS"),
                (ci, args) => UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.CanOpen && CanFloorNumber.Value != 0, true),
                null,
                OperationMode, CanFloorNumber);

            // Set up SPC specific dependencies
            void availableIfSpc(ConfigurationItem ci, object[] args)
            {
                UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.Spc, true);
            }

            // Shown only in SPC mode with a main mode other than Normal. Since the flag passes
            // true, nested items are affected as well.
            void availableIfNotSpcNormal(ConfigurationItem ci, object[] args)
            {
                UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.Spc && SpcMainMode.Value != (int)SpcMainModeType.Normal, true);
            }

            // NumberOfFloors gets two rules under OperationMode, this one and the not-Normal rule
            // registered further down, which runs later. Example: in SPC with Normal, this rule
            // shows the control and the later one removes it again.
            AddDependency(NumberOfFloors, availableIfSpc, null, OperationMode);
            AddDependency(Child("SPC_NODE_ID"), availableIfSpc, null, OperationMode);
            AddDependency(Child(SpcMainModeId), availableIfSpc, null, OperationMode);
            AddDependency(Child("SPC_DISPLAY_FLOOR_ERROR_TEXT"), availableIfSpc, null, OperationMode);
            AddDependency(Child("SPC_FLOOR_ANNOUNCER"), availableIfSpc, null, OperationMode);
            AddDependency(Child("ARRIVAL_SOUND_GROUP"), availableIfSpc, null, OperationMode);
            AddDependency(Child("USER_MESSAGES"), availableIfSpc, null, OperationMode);
            AddDependency(Child("SPC_INPUT_MAP"), availableIfSpc, null, OperationMode);
            AddDependency(Child("BINARY_0_IS_FIRST_FLOOR"), availableIfSpc, null, OperationMode);
            AddDependency(Child("INPUT_TYPE"), availableIfSpc, null, OperationMode);

            for (uint i = 1; i <= SPC_MAX_FLOOR; i++)
            {
                // Each SPC floor item is compared with its own floor number. With NumberOfFloors
                // at 10, floors 1 to 10 are shown in SPC mode and floors 11 to 32 are removed. No
                // recurse flag is passed, so only the item itself changes.
                AddDependency(Child($"SPC_FLOOR_GROUP_{i}"), availableIfSpcAndLowerFloor, new object[] { i }, OperationMode, NumberOfFloors);
                AddDependency(Child($"SPC_FLOOR_TEXT_{i}"), availableIfSpcAndLowerFloor, new object[] { i }, OperationMode, NumberOfFloors);
                AddDependency(Child($"SPC_FLOOR_SOUND_INDEX_{i}"), availableIfSpcAndLowerFloor, new object[] { i }, OperationMode, NumberOfFloors);
            }
            AddDependency(
                NumberOfFloors,
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("ARRIVAL_TRIGGER"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("SPC_DISPLAY_REDUCED_TIME"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("SPC_DISPLAY_OFF_TIME"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("MOVING_ARROW"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("MOVING_ARROW_DELAY"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("CAR_ARROW"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("FLOOR_ARROW"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("FIXED_LOGO_NAME"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            AddDependency(
                Child("GRAPHICS_ARROWS"),
                availableIfNotSpcNormal, null,
                OperationMode, SpcMainMode);
            // SPC_STANDALONE is tied to the main mode only on firmware 2.6 or later.
            if (Device.DeviceInfo.FirmwareVersion >= new Version(2, 6))
            {
                AddDependency(
                    Child("SPC_STANDALONE"),
                    availableIfNotSpcNormal, null,
                    OperationMode, SpcMainMode);
            }
            // Shown only in SPC mode with one of the two external-position main modes.
            AddDependency(
                Child("GENERATE_MOVING_ARROWS"),
                (ci, args) => UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.Spc && (SpcMainMode.Value == (int)SpcMainModeType.ExternalPositionBle || SpcMainMode.Value == (int)SpcMainModeType.ExternalPositionCan), true),
                null,
                OperationMode, SpcMainMode);

            // Car/floor display dependency
            void availableIfCar(ConfigurationItem ci, object[] args)
            {
                // A car display means SPC with SPC_NODE_ID 10 or lower, or CANopen with
                // CAN_FLOOR_NUMBER 0. Example: SPC node 11 counts as a floor display, so the car
                // items are removed and the floor items shown.
                UpdateAvailableForItem(ci, (OperationMode.Value == (int)OperationModeType.Spc && SpcNodeId.Value <= 10) || (OperationMode.Value == (int)OperationModeType.CanOpen && CanFloorNumber.Value == 0), true);
            }

            void availableIfFloor(ConfigurationItem ci, object[] args)
            {
                UpdateAvailableForItem(ci, (OperationMode.Value == (int)OperationModeType.Spc && SpcNodeId.Value > 10) || (OperationMode.Value == (int)OperationModeType.CanOpen && CanFloorNumber.Value != 0), true);
            }

            AddDependency(Child("CAR_DISPLAY_SHOW_FIXED_ICONS"), availableIfCar, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("CAR_DISPLAY_SHOW_DYNAMIC_ICONS"), availableIfCar, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("CAR_DISPLAY_SHOW_FIXED_TEXT"), availableIfCar, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("CAR_DISPLAY_SHOW_LOGO"), availableIfCar, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("FLOOR_DISPLAY_SHOW_FIXED_ICONS"), availableIfFloor, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("FLOOR_DISPLAY_SHOW_DYNAMIC_ICONS"), availableIfFloor, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("FLOOR_DISPLAY_SHOW_FIXED_TEXT"), availableIfFloor, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("FLOOR_DISPLAY_SHOW_FLOOR_TEXT_ON_ARRIVAL"), availableIfFloor, null, OperationMode, SpcMainMode, CanFloorNumber);
            AddDependency(Child("FLOOR_DISPLAY_SHOW_LOGO"), availableIfFloor, null, OperationMode, SpcMainMode, CanFloorNumber);

            // SetupTheme has to run before the ForEach below so that DisplayTheme gets a hook.
            // SetupNumberOfFloorsDetermined needs the NumberOfFloors entries registered above.
            SetupTheme();
            SetupTrunkGroupsShowAsync();
            SetupNumberOfFloorsDetermined();
            SetupNumberOfFloorsChangedByUser();
            SetupFloorsLabelsChangedByUser();
            SetupInputMapShow();
            SetupMainModeChangedByUser();
            SetupOperationModeChangedByUser();
            SetupDisplayReducedAndOffTimes();

            // Hooks each source except NumberOfFloors, whose hook is installed in
            // SetupNumberOfFloorsDetermined. The hook's callback runs UpdateDependencies for the
            // source, and the source's targets are passed along with it.
            dependencies.ToList().ForEach(kv =>
            {
                if (kv.Key != NumberOfFloors)
                {
                    kv.Key.OnFixedSetup((ci, deps) => UpdateDependencies(ci), kv.Value.Select(d => d.Target).ToArray());
                }
            });

            void availableIfSpcAndLowerFloor(ConfigurationItem ci, object[] args)
            {
                // Reads the floor number that was boxed into the argument array at registration,
                // for example 5 for SPC_FLOOR_TEXT_5.
                var floorNumber = (uint)args[0];
                UpdateAvailableForItem(ci, OperationMode.Value == (int)OperationModeType.Spc && floorNumber <= NumberOfFloors.Value);
            }
        }

        /// <summary>
        /// The colour pickers are shown only for the Customizable theme. When the user switches to
        /// it, both colours are reread from the device with uncancellable tokens. The handler
        /// returns true either way.
        /// </summary>
        private void SetupTheme()
        {
            void availableIfCustomizableDisplay(ConfigurationItem ci, object[] args)
            {
                UpdateAvailableForItem(ci, DisplayTheme.Value == (int)DisplayThemeType.Customizable, true);
            }

            AddDependency(Child("DISPLAY_BACKGROUND_COLOR"),
                availableIfCustomizableDisplay, null,
                DisplayTheme);
            AddDependency(Child("DISPLAY_FOREGROUND_COLOR"),
                availableIfCustomizableDisplay, null,
                DisplayTheme);

            Child("DISPLAY_THEME").OnChangedByUserSetup(async (ci, args) =>
            {
                var backgroundColor = args[0] as ColorPickerControl;
                var foregroundColor = args[1] as ColorPickerControl;
                if ((ci as OptionsControl).Value == (int)DisplayThemeType.Customizable)
                {
                    await ReadParameter(backgroundColor, new CancellationToken(), false);
                    await ReadParameter(foregroundColor, new CancellationToken(), false);
                }
                return true;
            },
            Child("DISPLAY_BACKGROUND_COLOR"),
            Child("DISPLAY_FOREGROUND_COLOR"));
        }

        /// <summary>
        /// Reads OperationMode, plus SpcMainMode when in SPC, under a ten-second timeout. It then
        /// hooks every trunk group to both controls; each trunk item is cast to GroupControl.
        /// </summary>
        private async Task SetupTrunkGroupsShowAsync()
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                var token = cts.Token;
                await ReadParameter(OperationMode, token, false);
                if (IsSpcMode)
                {
                    await ReadParameter(SpcMainMode, token, false);
                }
            }

            foreach (var trunkgroup in Configuration.Trunk.Items)
            {
                ((GroupControl)trunkgroup).OnFixedSetup((self, args) =>
                {
                    var groupControl = (GroupControl)self;
                    // In SPC, enabling follows the current main mode's rules and removal follows
                    // SpcTrunkGroupsRemoved. In CANopen, every group is enabled and removal
                    // follows CanOpenTrunkGroupsRemoved. In Unknown mode the group is left as it
                    // is.
                    if (IsSpcMode)
                    {
                        SpcMainModeRulesDict[(SpcMainModeType)SpcMainMode.Value].SetTrunkGroupEnabled(groupControl);
                        groupControl.Removed = SpcTrunkGroupsRemoved.Contains(groupControl.Id);
                    }
                    else if (IsCanOpenMode)
                    {
                        groupControl.Enabled = true;
                        groupControl.Removed = CanOpenTrunkGroupsRemoved.Contains(groupControl.Id);
                    }
                },
                OperationMode,
                SpcMainMode);
            }
        }

        /// <summary>
        /// Outside SPC the limits are 1..128. In SPC they come from the main mode rules; for
        /// example Normal gives 1..1 and Decimal_9_16 gives 9..16.
        /// </summary>
        private void UpdateNumberOfFloorsControlLimits()
        {
            var minFloor = CAN_OPEN_MIN_FLOOR;
            var maxFloor = CAN_OPEN_MAX_FLOOR;

            if (OperationMode.Value == (int)OperationModeType.Spc)
            {
                SpcMainModeRules spcMainModeRules = SpcMainModeRulesDict[(SpcMainModeType)SpcMainMode.Value];
                minFloor = spcMainModeRules.MinFloor;
                maxFloor = spcMainModeRules.MaxFloor;
            }

            NumberOfFloors.Min = minFloor;
            NumberOfFloors.Max = maxFloor;
        }

        /// <summary>
        /// Goes over SPC_FLOOR_GROUP_1 to 32 and shows a group only when its number is within
        /// Min..Max and not above the value. UpdateDependencies then re-runs the targets registered
        /// under NumberOfFloors, which include the same groups with the SPC-and-lower-floor rule,
        /// and that rule is applied last.
        /// </summary>
        private void SetupNumberOfFloorsDetermined()
        {
            NumberOfFloors.OnFixedSetup(
                (self, args) =>
                {
                    var min = NumberOfFloors.Min;
                    var max = NumberOfFloors.Max;
                    var n = NumberOfFloors.Value;
                    for (var i = MIN_FLOOR; i <= SPC_MAX_FLOOR; ++i)
                    {
                        bool available = i >= min && i <= max && i <= n;
                        UpdateAvailableForItem(Child($"SPC_FLOOR_GROUP_{i}"), available);
                    }
                    UpdateDependencies(self);
                },
                dependencies[NumberOfFloors].Select(d => d.Target).ToArray());
        }

        /// <summary>
        /// Sets Removed to the inverse of available. With recurse set on a GroupControl, every
        /// nested item and subitem gets the same flag; any other item changes only itself.
        /// </summary>
        private void UpdateAvailableForItem(ConfigurationItem item, bool available, bool recurse = false)
        {
            item.Removed = !available;
            if (recurse)
            {
                var groupControl = item as GroupControl;
                if (groupControl != null)
                {
                    foreach (var subItem in groupControl.ItemsAndSubitems)
                    {
                        subItem.Removed = !available;
                    }
                }
            }
        }

        /// <summary>
        /// Only index files with major 0 and minor 2 map the languages 0 to 4. Every other version,
        /// and every other language, keeps F0 and 01.
        /// </summary>
        private void GetSequenceFolder(Version indexFileVersion, int languageValue, out string languageFolder, out string subFolder)
        {
            languageFolder = "F0";
            subFolder = "01";
            if (indexFileVersion.Major == 0 && indexFileVersion.Minor == 2)
            {
                switch (languageValue)
                {
                    case 0:
                        languageFolder = "14"; // Swedish Spoken: SPC_LANGUAGE_SYNC
                        subFolder = "07";
                        break;
                    case 1:
                        languageFolder = "17"; // English: GLOBAL_YESNO-OK-NEXT_ALL
                        subFolder = "01";
                        break;
                    case 2:
                        languageFolder = "16"; // SPC_LANGUAGE_DKDENMARK
                        subFolder = "0B";
                        break;
                    case 3:
                        languageFolder = "1A"; // SPC_LANGUAGE_FIMASALA
                        subFolder = "08";
                        break;
                    case 4:
                        languageFolder = "11"; // SPC_LANGUAGE_FNMASE
                        subFolder = "03";
                        break;
                    default:
                        languageFolder = "F0";
                        subFolder = "01";
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses the sound file for the floor from the index file, using the folders picked for
        /// the language. If no file matches, nothing is written. The result is true in every case.
        /// </summary>
        private async Task<bool> SetSpcFloorSoundSequence(int language, int floorIndex, int floorNumber)
        {
            var indexControl = GetChild<SoundFileIndexControl>($"SPC_FLOOR_SOUND_INDEX_{floorIndex}");
            GetSequenceFolder(soundIndexService.SoundIndexVersion, language, out var languageFolder, out var subFolder);
            File? file = Configuration.IdxFile.GetFile(languageFolder, subFolder, floorNumber);
            if (file != null)
            {
                indexControl.SetValue(file);
                await WriteParameter(indexControl, new CancellationToken(), false, true);
            }
            return true;
        }

        /// <summary>
        /// Writes floorNumber as text into SPC_FLOOR_TEXT_n and returns true.
        /// </summary>
        private async Task<bool> SetSpcFloorLabel(int floorIndex, int floorNumber)
        {
            ParameterBaseControl textParam = GetChild<ParameterBaseControl>($"SPC_FLOOR_TEXT_{floorIndex}");

            textParam.SetValue((floorNumber++).ToString());
            await WriteParameter(textParam, new CancellationToken(), false, true);
            return true;
        }

        private async Task<bool> SetCanFloorSpeechSequence(int language, int floorIndex, int floorNumber)
        {
            await Task.Delay(1);
            return true;
        }

        /// <summary>
        /// Writes floorNumber as text into TEXT_POSITION_INDICATOR_n and returns true.
        /// </summary>
        private async Task<bool> SetCanFloorLabel(int floorIndex, int floorNumber)
        {
            ParameterBaseControl textParam = GetChild<ParameterBaseControl>($"TEXT_POSITION_INDICATOR_{floorIndex}");

            textParam.SetValue((floorNumber++).ToString());
            await WriteParameter(textParam, new CancellationToken(), false, true);
            return true;
        }

        /// <summary>
        /// Editing a floor text to an integer renumbers the floors above it. Example:
        /// NumberOfFloors 6 and SPC_FLOOR_TEXT_3 set to "5" gives floor 3 the sound for 5, and
        /// floors 4, 5 and 6 get texts "6", "7", "8" with matching sounds. A non-numeric text such
        /// as "G" changes nothing else.
        /// </summary>
        private void SetupFloorsLabelsChangedByUser()
        {
            for (var floorNumber = 1; floorNumber <= SPC_MAX_FLOOR; ++floorNumber)
            {
                Child($"SPC_FLOOR_TEXT_{floorNumber}").OnChangedByUserSetup(
                async (self, args) =>
                {
                    if (!IsSpcMode && floorNumber <= SPC_MAX_FLOOR)
                    {
                        return true;
                    }

                    var floorIndex = (int)GetSpcFloor(self);
                    if (!int.TryParse((self as StringControl)?.Value, out var floorLabelNumber))
                    {
                        return true;
                    }

                    await SetSpcFloorSoundSequence(DisplayLanguage.Value, floorIndex, floorLabelNumber);
                    floorLabelNumber++;
                    floorIndex++;
                    // Stops at NumberOfFloors, so floors above the configured count keep their
                    // texts.
                    while (floorIndex <= (uint)NumberOfFloors.Value)
                    {
                        if (!await SetSpcFloorLabel(floorIndex, floorLabelNumber))
                        {
                            return false;
                        }

                        if (!await SetSpcFloorSoundSequence(DisplayLanguage.Value, floorIndex, floorLabelNumber))
                        {
                            return false;
                        }

                        floorLabelNumber++;
                        floorIndex++;
                    }

                    return true;
                },
                OperationMode,
                SpcMainMode,
                DisplayLanguage,
                NumberOfFloors);
            }

            // Same renumbering for CANopen, but it always runs up to indicator 128 whatever
            // NumberOfFloors is. Setting TEXT_POSITION_INDICATOR_126 to "-1" writes "0" to 127 and
            // "1" to 128. Editing indicator 1 causes up to 127 separate writes.
            for (int i = 1; i <= CAN_OPEN_MAX_FLOOR; ++i)
            {
                Child($"TEXT_POSITION_INDICATOR_{i}").OnChangedByUserSetup(
                async (self, args) =>
                {
                    if (!IsCanOpenMode)
                    {
                        return true;
                    }

                    var floorIndex = (int)GetCanOpenFloor(self);
                    if (!int.TryParse((self as StringControl)?.Value, out var floorLabelNumber))
                    {
                        return true;
                    }

                    await SetCanFloorSpeechSequence(DisplayLanguage.Value, floorIndex, floorLabelNumber);
                    floorLabelNumber++;
                    floorIndex++;
                    while (floorIndex <= CAN_OPEN_MAX_FLOOR)
                    {
                        if (!await SetCanFloorLabel(floorIndex, floorLabelNumber))
                        {
                            return false;
                        }
                        if (!await SetCanFloorSpeechSequence(DisplayLanguage.Value, floorIndex, floorLabelNumber))
                        {
                            return false;
                        }
                        floorLabelNumber++;
                        floorIndex++;
                    }
                    return true;
                },
                DisplayLanguage,
                NumberOfFloors);
            }
        }

        /// <summary>
        /// In SPC, a user change to NumberOfFloors rewrites every input map for the current main
        /// mode, floor count and binary-0 setting. Outside SPC it does nothing.
        /// </summary>
        private void SetupNumberOfFloorsChangedByUser()
        {
            NumberOfFloors.OnChangedByUserSetup(async (self, args) =>
            {
                if (!IsSpcMode)
                {
                    return true;
                }

                if (!await RewriteInputMap((SpcMainModeType)SpcMainMode.Value, (uint)NumberOfFloors.Value, Binary0IsFirstFloor.Value))
                {
                    return false;
                }

                return true;
            },
            OperationMode,
            SpcMainMode,
            Binary0IsFirstFloor);
        }

        /// <summary>
        /// For each input map: switch ReadOnly on and take the no-argument FilterOptions branch,
        /// switch ReadOnly off, set the value from the rules and write it. It then applies the
        /// rules' ReadOnly and filters the options again to match. Example with Decimal_1_8 and 5
        /// floors: inputs 1 to 5 become 9 to 13 and read-only; inputs 6 and up become 0 and stay
        /// editable.
        /// </summary>
        private async Task<bool> RewriteInputMap(SpcMainModeType mainMode, uint numberOfFloors, bool bin0)
        {
            var spcInputMapCount = this.InputDict[Device.GetType()];
            if (Device.DeviceInfo.ProductInfo.Id == FDT7.ID && Device.DeviceInfo.FirmwareVersion >= new Version(2, 9, 14))
            {
                spcInputMapCount = 24;
            }
            logger.LogDebug($"RewriteInputMap for mainMode {mainMode}. Dependent on NUMBER_OF_FLOORS({numberOfFloors}) and BINARY_0_xx ({bin0}) ");
            for (int i = 1; i <= spcInputMapCount; ++i)
            {
                var inputMap = Child<OptionsControl>($"SPC_INPUT_MAP_{i}");
                var rules = SpcMainModeRulesDict[mainMode];

                inputMap.ReadOnly = true;
                MakeInputMapOptions(inputMap);
                inputMap.ReadOnly = false;
                rules.SetInputMapValue(inputMap, i, numberOfFloors, bin0);
                logger.LogDebug($"Fiddled-with parameter: {inputMap}");
                await WriteParameter(inputMap, new CancellationToken(), false, true);
                rules.SetInputMapEnabled(inputMap, i, numberOfFloors, bin0);
                MakeInputMapOptions(inputMap);
            }
            return true;
        }

        /// <summary>
        /// Editable maps are limited to 26 options: 0, 29 to 38, 45 to 54 and 63 to 67. Read-only
        /// maps call FilterOptions with no argument.
        /// </summary>
        void MakeInputMapOptions(OptionsControl inputMap)
        {
            var inputNumber = int.Parse(inputMap.Id[inputMap.Id.Length - 1].ToString());
            var emptyOptions = new[] { 0 };
            var decimalOptions = Enumerable.Range(29, 10).ToArray();
            var hallCallOptions = Enumerable.Range(45, 10).ToArray();
            var softkeyOptions = Enumerable.Range(63, 5).ToArray();
            var options = new List<int>();
            options.AddRange(emptyOptions);
            options.AddRange(decimalOptions);
            options.AddRange(hallCallOptions);
            options.AddRange(softkeyOptions);
            if (inputMap.ReadOnly)
            {
                inputMap.FilterOptions();
            }
            else
            {
                inputMap.FilterOptions(options.ToArray());
            }
        }

        /// <summary>
        /// Uses the same input count rule as RewriteInputMap. Each map reapplies its ReadOnly state
        /// and option filter when OperationMode, SpcMainMode, NumberOfFloors or
        /// BINARY_0_IS_FIRST_FLOOR changes, but only in SPC mode; no value is written here.
        /// </summary>
        private void SetupInputMapShow()
        {
            var spcInputMapCount = this.InputDict[Device.GetType()];
            if (Device.DeviceInfo.ProductInfo.Id == FDT7.ID && Device.DeviceInfo.FirmwareVersion >= new Version(2, 9, 14))
            {
                spcInputMapCount = 24;
            }
            for (int i = 1; i <= spcInputMapCount; ++i)
            {
                Child($"SPC_INPUT_MAP_{i}").OnFixedSetup(
                (self, args) =>
                {
                    if (!IsSpcMode)
                    {
                        return;
                    }
                    // Takes the input number from the last underscore segment, so
                    // "SPC_INPUT_MAP_12" gives 12.
                    var spcInputNr = int.Parse(self.Id.Split("_").Last().ToString());
                    var spcMainMode = (SpcMainModeType)SpcMainMode.Value;
                    SpcMainModeRulesDict[spcMainMode].SetInputMapEnabled(self as OptionsControl, spcInputNr, (uint)NumberOfFloors.Value, Binary0IsFirstFloor.Value);
                    MakeInputMapOptions(self as OptionsControl);
                },
                OperationMode,
                SpcMainMode,
                NumberOfFloors,
                Binary0IsFirstFloor);
            }
        }

        /// <summary>
        /// Returns true after replacing an out-of-range value with the main mode's default.
        /// Example: switching to Normal with 10 floors narrows the limits to 1..1, so the value
        /// becomes 1. In CANopen an out-of-range value makes DefaultNumberOfFloors throw.
        /// </summary>
        public bool MaybeUpdateNumberOfFloors()
        {
            if (NumberOfFloors.Value < NumberOfFloors.Min || NumberOfFloors.Value > NumberOfFloors.Max)
            {
                NumberOfFloors.SetValue((ulong)DefaultNumberOfFloors);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to enter configuration mode. If a password is required, it prompts once and
        /// retries. Any result other than Ok, a cancelled login or any other exception is logged
        /// and shown to the user in an alert; nothing is rethrown.
        /// </summary>
        protected async Task EnterConfigurationMode(CancellationToken cancellationToken)
        {
            try
            {
                var loginResult = await configModeService.EnterConfigMode(cancellationToken).ConfigureAwait(false);

                // Handle if we need to log in
                if (loginResult == LoginResult.PasswordRequired)
                {
                    var aLoginRes = await this.EnterPasswordProtectedMode(loginModeService, localizer, userDialogs).ConfigureAwait(false);
                    if (!aLoginRes.Success)
                    {
                        throw new OperationCanceledException(localizer["FAILED_TO_LOGIN"]);
                    }
                    else
                    {
                        loginResult = await configModeService.EnterConfigMode(cancellationToken).ConfigureAwait(false);
                    }
                }

                // Refetch configuration mode result
                if (loginResult != LoginResult.Ok)
                {
                    throw new OperationCanceledException(localizer["FAILED_TO_LOGIN"]);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                await userDialogs.AlertAsync(ex.Message, localizer["ERROR"], localizer["OK"]);
            }
        }

        /// <summary>
        /// On a real interface it exits configuration mode and then waits for the device to go
        /// idle, logging any error. On a phony interface it only exits, and errors reach the
        /// caller.
        /// </summary>
        public virtual async Task ExitConfigurationMode()
        {
            logger.LogInformation("Exiting configuration");
            if (!comIf.IsPhony)
            {
                try
                {
                    await configModeService.ExitConfigMode(new CancellationToken()).ConfigureAwait(false);
                    await idleModeService.WaitTillIdle(new CancellationToken()).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex);
                }
            }
            else
            {
                await configModeService.ExitConfigMode(new CancellationToken()).ConfigureAwait(false);
            }
        }

        private void SetupMainModeChangedByUser()
        {
            // When the user changes the main mode, the work runs on a pool thread under a loading
            // dialog and a one-minute token. The floor limits are updated first. NumberOfFloors is
            // written back only when it was in sync and had to be corrected. The input maps are
            // then rewritten in SPC mode, and for non-Normal modes four display parameters are
            // reread.
            SpcMainMode.OnChangedByUserSetup(
                async (ci, args) =>
                {
                    try
                    {
                        await Task.Run(async () =>
                        {
                            using var prog = userDialogs.Loading(localizer["FDTX_CHANGING_MAIN_MODE_LOADING_TITLE"]);
                            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                            var token = cts.Token;

                            UpdateNumberOfFloorsControlLimits();

                            if (NumberOfFloors.Synchronized == Synchronized.Successful && MaybeUpdateNumberOfFloors())
                            {
                                await WriteParameter(NumberOfFloors, token, false);
                            }
                            if (IsSpcMode)
                            {
                                if (!await RewriteInputMap((SpcMainModeType)SpcMainMode.Value, (uint)NumberOfFloors.Value, Binary0IsFirstFloor.Value))
                                {
                                    return false;
                                }
                            }

                            if ((ci as OptionsControl).Value != (int)SpcMainModeType.Normal)
                            {
                                await ReadParameter(Child<BoolControl>("SPC_STANDALONE"), token, false);
                                await ReadParameter(Child<OptionsControl>("ARRIVAL_TRIGGER"), token, false);
                                await ReadParameter(Child<NumericControl>("SPC_DISPLAY_REDUCED_TIME"), token, false);
                                await ReadParameter(Child<NumericControl>("SPC_DISPLAY_OFF_TIME"), token, false);
                                NumberOfFloors.SetValue(NumberOfFloors.Value);
                            }
                            return true;
                        });
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged. The handler reports true even when the inner
                        // work failed.
                        logger.LogError(ex);
                    }

                    return true;
                },
                OperationMode, SpcMainMode, NumberOfFloors, Binary0IsFirstFloor);
        }

        private void SetupOperationModeChangedByUser()
        {
            // Unless factory default is running, a user mode change exits and re-enters
            // configuration mode, waits ten seconds and rereads the basic values of the new mode.
            // It returns true on success and false if anything threw.
            OperationMode.OnChangedByUserSetup(
                async (ci, args) =>
                {
                    if (!comingFromDefault) // I.e. not Factory default
                    {
                        try
                        {
                            // When changing operation mode, we need to re-enter config mode
                            await Task.Run(async () =>
                            {
                                using var prog = userDialogs.Loading(localizer["FDTX_CHANGING_OPERATION_MODE_LOADING_TITLE"]);

                                await ExitConfigurationMode();

                                {
                                    // Short (one minute) timeout
                                    using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                                    var token = cts.Token;

                                    await EnterConfigurationMode(token);
                                    await Task.Delay(10000);

                                    // We now have changed from CAN to SPC (assuming that was the change)
                                    // Refetch all the basic values
                                    if (IsSpcMode)
                                    {
                                        await ReadParameter(SpcNodeId, token, false);
                                        await ReadParameter(SpcMainMode, token, false);
                                    }
                                    else if (IsCanOpenMode)
                                    {
                                        await ReadParameter(CanNodeId, token, false);
                                        await ReadParameter(Child<NumericControl>("CAN_OPEN_NON_STANDARD_HANDLING"), token, false);
                                        await ReadParameter(Child<NumericControl>("CAN_SELECTION_CALL_DELAY"), token, false);
                                        await ReadParameter(Child<OptionsControl>("CAN_LIFT_NUMBER_MASK"), token, false);
                                        await ReadParameter(Child<NumericControl>("CAN_FLOOR_NUMBER"), token, false);
                                        await ReadParameter(Child<BitMaskControl>("CAN_CAR_DOOR_NUMBER_MASK"), token, false);
                                        await ReadParameter(Child<BoolControl>("CAN_CAR_DISPLAY_SHOW_NEXT_STOP"), token, false);
                                        await ReadParameter(Child<BoolControl>("CAN_CAR_DISPLAY_SHOW_ERROR_CODE"), token, false);
                                        await ReadParameter(Child<BoolControl>("CAN_FLOOR_DISPLAY_SHOW_OOO"), token, false);
                                        await ReadParameter(Child<BoolControl>("CAN_FLOOR_DISPLAY_SHOW_ERROR_CODE"), token, false);
                                    }
                                }
                            });
                            return true;
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex);
                        }

                        return false;
                    }
                    else
                    {
                        // The flag is cleared here as well, so one factory-default mode write
                        // suppresses the handler only once.
                        comingFromDefault = false;
                        return true;
                    }
                },
                OperationMode, SpcMainMode, NumberOfFloors, Binary0IsFirstFloor);
        }

        // Returns true if OK
        bool DisplayReducedAndOffTimesValidation(uint offTime, uint reducedTime)
        {
            // An off time of 0 accepts any reduced time. Otherwise the reduced time must not
            // exceed the off time. Example: off 30 with reduced 60 fails; off 0 with reduced 60
            // passes.
            if (offTime == 0)
            {
                return true;
            }
            if (offTime < reducedTime)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whichever of the two times the user changes, a violation makes the other control copy
        /// the new value, which is then written. Example: reduced 60 and off set to 30 gives
        /// reduced 30; off 60 and reduced set to 90 gives off 90.
        /// </summary>
        void SetupDisplayReducedAndOffTimes()
        {
            var displayOffTime = Child<NumericControl>("SPC_DISPLAY_OFF_TIME");
            var displayReducedTime = Child<NumericControl>("SPC_DISPLAY_REDUCED_TIME");

            displayOffTime.OnChangedByUserSetup(async (self, args) =>
            {
                if (!DisplayReducedAndOffTimesValidation((uint)displayOffTime.Value, (uint)displayReducedTime.Value))
                {
                    displayReducedTime.SetValue(displayOffTime.Value);
                    await WriteParameter(displayReducedTime, new CancellationToken(), false, true);
                }
                return true;
            }, displayReducedTime);

            displayReducedTime.OnChangedByUserSetup(async (self, args) =>
            {
                if (!DisplayReducedAndOffTimesValidation((uint)displayOffTime.Value, (uint)displayReducedTime.Value))
                {
                    displayOffTime.SetValue(displayReducedTime.Value);
                    await WriteParameter(displayOffTime, new CancellationToken(), false, true);
                }
                return true;
            }, displayOffTime);
        }

        /// <summary>
        /// Main modes without their own action set every input map to 0.
        /// </summary>
        private static void InputMapSetValueAction_Default(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.SetValue(0);
        }

        /// <summary>
        /// Input i carries floor i, value 9 + i - 1, while i is within the floor count. With 5
        /// floors, inputs 1 to 5 get 9 to 13 and inputs 6 to 8 get 0.
        /// </summary>
        private static void InputMapSetValueAction_Decimal_1_8(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            var value = (inputNr <= numberOfFloors) ? 9 + inputNr - 1 : 0;
            control.SetValue(value);
        }

        /// <summary>
        /// Input i stands for floor i + 8. With 12 floors, inputs 1 to 4 get 17 to 20 and input 5
        /// onwards gets 0.
        /// </summary>
        private static void InputMapSetValueAction_Decimal_9_16(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            var value = (inputNr + 8 <= numberOfFloors) ? 17 + inputNr - 1 : 0;
            control.SetValue(value);
        }

        /// <summary>
        /// Inputs numbered up to the count Utils.BitsRequried returns take their own number as
        /// value. The count is taken for the floor count, reduced by one when bin0 is set. Every
        /// other input gets 0.
        /// </summary>
        private static void InputMapSetValueAction_Binary(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            var value = (inputNr <= Utils.BitsRequried((int)numberOfFloors - (bin0 ? 1 : 0))) ? inputNr : 0;
            control.SetValue(value);
        }

        /// <summary>
        /// The default leaves every input map editable.
        /// </summary>
        private static void InputMapEnabledAction_Default(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            control.ReadOnly = false;
        }

        private static void InputMapEnabledAction_Decimal_1_8(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            // Read-only exactly when the Decimal_1_8 value action gave the input a non-zero value.
            // Mapped inputs are locked; unused ones stay editable.
            control.ReadOnly = inputNr <= numberOfFloors;
        }

        private static void InputMapEnabledAction_Decimal_9_16(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            // The same rule for Decimal_9_16: with 12 floors, inputs 1 to 4 are locked.
            control.ReadOnly = inputNr + 8 <= numberOfFloors;
        }

        private static void InputMapEnabledAction_Binary(OptionsControl control, int inputNr, uint numberOfFloors, bool bin0)
        {
            // Locked exactly for the inputs the binary value action numbers, so the remaining
            // inputs stay editable.
            control.ReadOnly = inputNr <= Utils.BitsRequried((int)numberOfFloors - (bin0 ? 1 : 0));
        }

        /// <summary>
        /// Records the operation mode and sound index version on the device info. Plain FDT4/5/7
        /// below firmware 2.10.0 read the mode from the device. Those on 2.10.0 or later are fixed
        /// to CANopen, and the Octans types are fixed to SPC, in both cases with the mode control
        /// hidden.
        /// </summary>
        public async Task SetMainOperationMode(CancellationToken token)
        {
            try
            {
                var deviceInfo = Device.DeviceInfo as FDTxDeviceInfo;
                try
                {
                    var productId = deviceInfo.ProductInfo.Id;
                    var softwareVersion = deviceInfo.FirmwareVersion;
                    var om = OperationMode;
                    // The Octans types are not in this first test, so they reach the SPC branch
                    // whatever their firmware.
                    if ((softwareVersion < new Version(2, 10, 0) && (productId == FDT4.ID || productId == FDT5.ID || productId == FDT7.ID)))
                    {
                        await ReadParameter(om, token, false);
                        deviceInfo.OperationMode = (FDTxConfigurationHandler.OperationModeType)om.Value;
                        deviceInfo.SoundIndexVersion = soundIndexService.SoundIndexVersion;
                    }
                    else if (productId == FDT4.ID || productId == FDT5.ID || productId == FDT7.ID)
                    {
                        // For FDT4/5/7 revision 2.10
                        deviceInfo.OperationMode = OperationModeType.CanOpen;
                        om.SetValue((int)OperationModeType.CanOpen);
                        om.IsVisible = false;
                    }
                    else if (productId == FDT4Octans.ID || productId == FDT5Octans.ID || productId == FDT7Octans.ID)
                    {
                        // For FDT4/5/7 with Octans function Spc mode always, the SoundIndex has the v0.2 version
                        deviceInfo.OperationMode = OperationModeType.Spc;
                        om.SetValue((int)OperationModeType.Spc);
                        om.IsVisible = false;
                    }
                }
                catch (Exception)
                {
                }
                // Runs even when the mode branch threw. If DeviceInfo is not an FDTxDeviceInfo,
                // the failure here is swallowed by the outer catch.
                deviceInfo.SoundIndexVersion = soundIndexService.SoundIndexVersion;
            }
            catch (Exception)
            {
            }
        }
    }
}
