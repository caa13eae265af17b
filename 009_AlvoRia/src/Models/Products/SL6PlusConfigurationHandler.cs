/*
 * Configuration handler resolved for the SL6Plus product; it adds product rules on top of the base
 * ConfigurationHandler. SetupParameters looks up parameter controls by name through Child and
 * links each one to the controls it depends on. OnFixedSetup rules recompute read-only state,
 * option lists, ranges or visibility, and OnChangedByUserSetup rules write a dependent parameter
 * when the user changes one. Many rules branch on Device.DeviceInfo.FirmwareVersion, so that
 * version must be known before setup runs. ReadGroupParams repeats the NIF visibility rule after
 * every group read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using ValviMex.Localization;
using ValviMex.MessengerHub;
using ValviMex.eConnect.MobileClientApi;
using Microsoft.Extensions.Logging;


using AlvoRia.Services.IO;
using AlvoRia.Services.User;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.Settings;

using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.CommonSerialDataCommands;

using AlvoRia.ComInterfaces;
using AlvoRia.Resources.Configuration;
using Unity;
using Acr.UserDialogs;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(ConfigurationHandler), typeof(SL6Plus))]
    public class SL6PlusConfigurationHandler : ConfigurationHandler
    {
        /// <summary>
        /// Passes every dependency straight to the base handler and adds no state of its own.
        /// </summary>
        public SL6PlusConfigurationHandler(IComIf comIf,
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
                                        ISettingsService settingsService)
                                : base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {

        }

        /// <summary>
        /// Sends two factory-default commands in a fixed order, Heab first and then EN81_21_Eng.
        /// The second is sent only after the first SendReceive completes.
        /// </summary>
        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            FactoryDefaultCommand cmdHeab = SL6PlusCommands.FactoryDefault(SL6PlusCommands.FactoryDefaultSetting.Heab);
            await ComIf.SendReceive(cmdHeab, cancellationToken);

            FactoryDefaultCommand cmdEn812Eng = SL6PlusCommands.FactoryDefault(SL6PlusCommands.FactoryDefaultSetting.EN81_21_Eng);
            await ComIf.SendReceive(cmdEn812Eng, cancellationToken);
        }

        protected override void SetupParameters()
        {
            //HOTLINE
            List<string> hotlineCmds = new()
            {
                "PHONE_NUMBER_1",
                "PHONE_NUMBER_2",
                "PHONE_NUMBER_3",
                "PHONE_NUMBER_4",
                "LMS_ALARM",
                "TEST_ALARM",
            };

            // Each hotline parameter X is linked to the HOTLINE switch, and X_CPC is linked to the
            // matching X_CALL_TYPE.
            foreach (string cmd in hotlineCmds)
            {
                // X is read-only exactly while the HOTLINE bool control is true.
                Child(cmd).OnFixedSetup((self, args) => ((self as StringControl).ReadOnly = (args[0] as BoolControl).Value), Child("HOTLINE"));
                // X_CPC is editable only when X_CALL_TYPE holds 3; for example, PHONE_NUMBER_2_CPC
                // follows PHONE_NUMBER_2_CALL_TYPE.
                Child(cmd + "_CPC").OnFixedSetup((self, args) => ((self as NumericControl).ReadOnly = (args[0] as OptionsControl).Value != 3), Child(cmd + "_CALL_TYPE"));
            }

            //INPUTS
            int nInputs = 2;
            // Inputs 1 and 2 get identical rules; names are built as INPUT_1_..., INPUT_2_... when
            // the rules are set up, not inside the lambdas.
            for (int i = 1; i <= nInputs; i++)
            {
                // The LMS code is editable only when the input function is LMS (2).
                Child(string.Format("INPUT_{0}_LMS_CODE", i)).OnFixedSetup((self, args) => ((self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value != (int)InputFunctionOptions.LMS), Child(string.Format("INPUT_{0}_FUNCTION", i)));

                // The value is editable for LMS or CallDelay. For Filter it is editable only on
                // firmware from 4.60 up to below 4.83, or exactly 4.90, and it is read-only
                // otherwise. For example, Filter on 4.70 is editable, on 4.85 read-only, and on
                // 4.90 editable.
                Child(string.Format("INPUT_{0}_VALUE", i)).OnFixedSetup((self, args) =>
                {
                    NumericControl param = self as NumericControl;
                    OptionsControl options = args[0] as OptionsControl;

                    if (options.Value == (int)InputFunctionOptions.LMS ||
                        options.Value == (int)InputFunctionOptions.CallDelay)
                    {
                        param.ReadOnly = false;
                    }
                    else if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 60) &&
                        (Device.DeviceInfo.FirmwareVersion < new Version(4, 83) || Device.DeviceInfo.FirmwareVersion == new Version(4, 90)))
                    {
                        param.ReadOnly = options.Value != (int)InputFunctionOptions.Filter;
                    }
                    else
                    {
                        param.ReadOnly = true;
                    }
                }, Child(string.Format("INPUT_{0}_FUNCTION", i)));

                // The filter delay is wired only for firmware 4.83 and later, except 4.90, which
                // is the complement of the Filter case above. It is editable only while the
                // function is Filter.
                if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 83) &&
                    Device.DeviceInfo.FirmwareVersion != new Version(4, 90))
                {
                    Child(string.Format("INPUT_{0}_FILTER_DELAY", i)).OnFixedSetup((self, args) => ((self as NumericControl).ReadOnly = (args[0] as OptionsControl).Value != (int)InputFunctionOptions.Filter), Child(string.Format("INPUT_{0}_FUNCTION", i)));
                }

                // The unit is editable only for LMS; for the other functions it is read-only.
                Child(string.Format("INPUT_{0}_UNIT", i)).OnFixedSetup((self, args) => ((self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value != (int)InputFunctionOptions.LMS), Child(string.Format("INPUT_{0}_FUNCTION", i)));


                // When the user picks CallDelay, or Filter on firmware 4.60 and later, the unit is
                // forced to Seconds and written to the device immediately. That write uses
                // CancellationToken.None, so it cannot be cancelled.
                Child(string.Format("INPUT_{0}_FUNCTION", i)).OnChangedByUserSetup(async (self, args) =>
                {
                    OptionsControl options = self as OptionsControl;
                    if (options.Value == (int)InputFunctionOptions.CallDelay || (Device.DeviceInfo.FirmwareVersion >= new Version(4, 60) && options.Value == (int)InputFunctionOptions.Filter))
                    {
                        OptionsControl unit = args[0] as OptionsControl;
                        unit.SetValue((int)InputUnitTypes.Seconds);
                        await WriteParameter(unit, CancellationToken.None);
                    }
                    return true;
                }, Child(string.Format("INPUT_{0}_UNIT", i)));

                // The value's allowed range follows the function: Filter 0 to 30, CallDelay 1 to
                // 60, LMS 0 to 0xFFFF (65535). Any other function leaves Min and Max as they were
                // and never forces a reset.
                Child(string.Format("INPUT_{0}_FUNCTION", i)).OnFixedSetup(async (self, args) =>
                {
                    OptionsControl options = self as OptionsControl;
                    NumericControl param = args[0] as NumericControl;
                    bool forceDefault = false;
                    switch (options.Value)
                    {
                        case (int)InputFunctionOptions.Filter:
                            param.Min = 0;
                            param.Max = 30;
                            if (param.Value < param.Min || param.Value > param.Max) forceDefault = true;
                            break;
                        case (int)InputFunctionOptions.CallDelay:
                            param.Min = 1;
                            param.Max = 60;
                            if (param.Value < param.Min || param.Value > param.Max) forceDefault = true;
                            break;
                        case (int)InputFunctionOptions.LMS:
                            param.Min = 0b0;
                            param.Max = 0xFFFF;
                            if (param.Value < param.Min || param.Value > param.Max) forceDefault = true;
                            break;
                        default:
                            break;
                    }

                    // A value outside the new range is replaced and written at once. For LMS it
                    // becomes Min; otherwise it becomes Max. For example, switching to CallDelay
                    // with value 0 gives 60, Filter with 45 gives 30, and LMS with -1 gives 0.
                    if (forceDefault)
                    {
                        param.SetValue(options.Value == (int)InputFunctionOptions.LMS ? param.Min : param.Max);
                        await WriteParameter(param, CancellationToken.None);
                    }
                }, Child(string.Format("INPUT_{0}_VALUE", i)));
            }

            //VOICE STATIONS
            List<OptionsControl> voiceStationTypes = new();
            // All six type controls are collected first, so that each station's rule can take all
            // six as its dependencies.
            int nVoiceStations = 6;
            //get types list
            for (int i = 1; i <= nVoiceStations; i++)
            {
                voiceStationTypes.Add(Child(string.Format("VOICE_STATION_{0}_TYPE", i)) as OptionsControl);
            }

            for (int i = 1; i <= nVoiceStations; i++)
            {
                //create the cross-dependency
                voiceStationTypes[i - 1].OnFixedSetup((self, args) =>
                {
                    // Each station scans the other stations' types, skipping itself by Id. If any
                    // other station is CarUnit (0), this station gets the option list without car.
                    // Otherwise it gets the list with car, so once one station is CarUnit the
                    // others are no longer offered it.
                    foreach (OptionsControl obj in args)
                    {
                        if (obj.Id != self.Id)
                        {
                            if (obj.Value == (int)VoiceStationTypeIncCarOptions.CarUnit)
                            {
                                (self as OptionsControl).Options = Configuration.GetOptionsList("VOICE_STATION_TYPE_EXC_CAR_OPTIONS");
                                // The break is required; without it, a later non-car station would
                                // reset the list to the including-car options.
                                break;
                            }
                            else
                            {
                                (self as OptionsControl).Options = Configuration.GetOptionsList("VOICE_STATION_TYPE_INC_CAR_OPTIONS");
                            }
                        }
                    }
                }, voiceStationTypes.ToArray());

                // Emergency bell and fire mode are read-only when the station type equals 2, the
                // Fire value of VoiceStationTypeIncCarOptions.
                Child(string.Format("VOICE_STATION_{0}_EMERGENCY_BELL", i)).OnFixedSetup((self, args) => ((self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value == 2), Child(string.Format("VOICE_STATION_{0}_TYPE", i)));
                Child(string.Format("VOICE_STATION_{0}_FIRE_MODE", i)).OnFixedSetup((self, args) => ((self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value == 2), Child(string.Format("VOICE_STATION_{0}_TYPE", i)));

            }

            //REMOTE SERVICE
            if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 50))
            {
                // These rules apply only from firmware 4.50. Fallback alarm delay and dual test
                // alarms become read-only while PSTN_GSM_FALLBACK is Disabled (0).
                List<string> remoteServiceCmds = new()
                {
                    "FALLBACK_ALARM_DELAY",
                    "DUAL_TEST_ALARMS",
                };

                foreach (string cmd in remoteServiceCmds)
                {
                    Child(cmd).OnFixedSetup((self, args) => ((self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value == ((int)FallbackModeOptions.Disabled)), Child("PSTN_GSM_FALLBACK"));
                }

                // The interval in hours is editable only while TEST_ALARM_INTERVAL is 0.
                Child("TEST_ALARM_INTERVAL_HOURS").OnFixedSetup((self, args) => ((self as ParameterBaseControl).ReadOnly = (args[0] as NumericControl).Value != 0), Child("TEST_ALARM_INTERVAL"));
            }

            //NIF CHECK
            if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 94))
            {
                // From firmware 4.94, NIF_CHECK itself is always hidden, and NIF_ENABLED is shown
                // only when NIF_CHECK reads 6. For example, a value of 6 shows the option and 0
                // hides it.
                Child("NIF_CHECK").OnFixedSetup((self, args) =>
                {
                    (self as NumericControl).IsVisible = false;

                    var param = self as NumericControl;
                    var checkOption = args[0] as BoolControl;
                    if (param.Value == 6)
                    {
                        checkOption.IsVisible = true;
                    }
                    else
                    {
                        checkOption.IsVisible = false;
                    }

                }, Child("NIF_ENABLED"));
            }
        }

        /// <summary>
        /// After the base reads the group, this applies the NIF visibility rule again using the
        /// freshly read NIF_CHECK value. It runs after every group read on firmware 4.94 and later,
        /// whatever items the group held.
        /// </summary>
        public override async Task ReadGroupParams(IEnumerable<ParameterBaseControl> dependencies, IEnumerable<ParameterBaseControl> items, bool ignoreErrorDiag = false)
        {
            await base.ReadGroupParams(dependencies, items, ignoreErrorDiag);

            if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 94))
            {
                var param = Child("NIF_CHECK") as NumericControl;
                param.IsVisible = false;
                var checkOption = Child("NIF_ENABLED") as BoolControl;
                if (param.Value == 6)
                {
                    checkOption.IsVisible = true;
                }
                else
                {
                    checkOption.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// These enum values are compared directly with OptionsControl.Value, so they must match
        /// the option values the controls carry.
        /// </summary>
        private enum FallbackModeOptions
        {
            Disabled = 0,
            PriorityPSTN = 1,
            PriorityGSM = 2,
        }
        /// <summary>
        /// Protected, unlike the other enums, so subclasses can use the same input function values.
        /// </summary>
        protected enum InputFunctionOptions
        {
            None = 0,
            Filter = 1,
            LMS = 2,
            ClearMaintenance = 3,
            FireMode = 4,
            AlarmButton = 5,
            CallDelay = 6
        }

        private enum InputUnitTypes
        {
            Minutes = 0,
            Seconds = 1,
            Counts = 2
        }

        private enum VoiceStationTypeIncCarOptions
        {
            CarUnit = 0,
            CarTopLiftPit = 1,
            Fire = 2
        }
    }
}
