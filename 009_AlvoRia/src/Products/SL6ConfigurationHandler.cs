/*
 * Configures SL6 devices through the shared ConfigurationHandler base. The factory-default
 * override drives the device through a fixed sequence of modes and then retries entering config
 * mode until the password state is Ok. SetupParameters links parameter controls by name: each
 * registered callback receives the listed controls as args and sets the subject's read-only flag,
 * options list or value range from their values. Several of these rules depend on the device's
 * firmware version. The private enums are compared by ordinal with OptionsControl.Value, so their
 * member order has to match the option indices.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Data;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using ValviMex.eConnect.MobileClientApi;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.Services.App;
using AlvoRia.Services.IO;
using AlvoRia.Services.User;
using AlvoRia.Services.Settings;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(ConfigurationHandler), typeof(SL6))]

    public class SL6ConfigurationHandler : ConfigurationHandler
    {
        protected SL6 _sl6;
        /// <summary>
        /// This service is resolved from the app's IoC container in the constructor, because the
        /// app itself is not passed to the base class.
        /// </summary>
        private IIdleModeService idleModeService;

        public SL6ConfigurationHandler(IComIf comIf, DeviceConfigurationConfig config, Models.Products.IProduct device, IDeviceSoundIndexService soundIndexService, ILogger logger, IApp app, IMessengerHub messengerHub, IChangeLogFileSystemCache changeLogFileSystemCache, IEConnectMobileClientApi eConnectApi, ILocalizer localizer, IFileSystemService fileSystemService, IUserService userService, IUserDialogs userDialogs, ISettingsService settingsService) : base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {
            idleModeService = app.IocManager.Resolve<IIdleModeService>();
        }

        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            // The order matters: test mode is entered only after config mode has been left and the
            // device has gone idle.
            await ComIf.SendReceive(SL6Commands.ExitConfigMode(), cancellationToken);
            await idleModeService.WaitTillIdle(cancellationToken);
            await ComIf.SendReceive(SL6Commands.EnterTestMode(), cancellationToken);
            // Two factory defaults are applied one after the other inside the same test-mode
            // session, before test mode is exited.
            var cmd = SL6Commands.FactoryDefault(SL6Commands.FactoryDefaultSetting.Heab);
            await ComIf.SendReceive(cmd, cancellationToken);
            var cmd2 = SL6Commands.FactoryDefault(SL6Commands.FactoryDefaultSetting.EN81_21_Eng);
            await ComIf.SendReceive(cmd2, cancellationToken);
            await ComIf.SendReceive(SL6Commands.ExitTestMode(), cancellationToken);
            // The wait for idle comes before the retries so that the first attempt to enter config
            // mode is not made while the device is still changing mode.
            await idleModeService.WaitTillIdle(cancellationToken);

            // Wait for device to exit busy state etc...
            for (var i = 0; i < 10; i++)
            {
                var shortCmd = SL6Commands.EnterConfigMode();
                await ComIf.SendReceive(shortCmd, cancellationToken);
                // The loop stops at the first Ok; after ten failed attempts it ends without an
                // exception.
                if (shortCmd.GetResponse().State == PasswordEntryResponse.States.Ok)
                    break;

                // The delay grows by 100 ms per attempt, from 1000 ms after the first try to 1900
                // ms after the tenth, so the worst case waits about 14.5 seconds in total.
                await Task.Delay(1000 + (i * 100));
            }
        }

        /// <summary>
        /// The members are ordinals, so Disabled matches option value 0.
        /// </summary>
        enum FallbackModeOptions
        {
            Disabled,
            PriorityPSTN,
            PriorityGSM,
        }

        /// <summary>
        /// The values 0 to 6 are compared with the INPUT_x_FUNCTION option value; for example, LMS
        /// is 2 and CallDelay is 6.
        /// </summary>
        protected enum InputFunctionOptions
        {
            None,
            Filter,
            LMS,
            ClearMaintenance,
            FireMode,
            AlarmButton,
            CallDelay
        }
        /// <summary>
        /// Seconds is 1, which is the value written to the unit control below.
        /// </summary>
        enum InputUnitTypes
        {
            Minutes,
            Seconds,
            Counts
        }
        enum VoiceStationTypeIncCarOptions
        {
            CarUnit,
            CarTopLiftPit,
            Fire
        }

        protected override void SetupParameters()
        {
            List<string> hotlineChildControlls = new List<string>() { "PHONE_NUMBER_1", "PHONE_NUMBER_2", "PHONE_NUMBER_3", "PHONE_NUMBER_4", "LMS_ALARM", "TEST_ALARM" };
            foreach (string stringControl in hotlineChildControlls)
            {
                // Each hotline-related string becomes read-only while the HOTLINE boolean is true.
                Child(stringControl).OnFixedSetup((self, args) =>
                {
                    (self as StringControl).ReadOnly = (args[0] as BoolControl).Value;
                }, Child("HOTLINE"));

                // The matching _CPC numeric is editable only when its _CALL_TYPE option value is
                // exactly 3.
                Child(stringControl + "_CPC").OnFixedSetup((self, args) =>
                {
                    (self as NumericControl).ReadOnly = (args[0] as OptionsControl).Value != 3;
                }, Child($"{stringControl}_CALL_TYPE"));
            }

            for (int x = 1; x <= 2; x++)
            {
                // The loop runs for inputs 1 and 2, and every control name is built from x.
                Child($"INPUT_{x}_LMS_CODE").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value != (int)InputFunctionOptions.LMS;
                }, Child($"INPUT_{x}_FUNCTION"));
                Child($"INPUT_{x}_VALUE").OnFixedSetup((self, args) =>
                {
                    var valueCtrl = (self as NumericControl);
                    var inputFunctionCtrl = args[0] as OptionsControl;
                    bool readOnly;

                    // Only LMS and CallDelay always leave the value editable.
                    if (inputFunctionCtrl.Value != (int)InputFunctionOptions.LMS && inputFunctionCtrl.Value != (int)InputFunctionOptions.CallDelay)
                    {
                        // Firmware from 4.60 up to but excluding 4.83, plus exactly 4.90, also
                        // allows editing for Filter. For example, 4.70 with Filter is editable,
                        // while 4.85 with Filter is read-only.
                        if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 60) && (Device.DeviceInfo.FirmwareVersion < new Version(4, 83) || Device.DeviceInfo.FirmwareVersion == new Version(4, 90)))
                            readOnly = inputFunctionCtrl.Value != (int)InputFunctionOptions.Filter;
                        else
                            readOnly = true;
                    }
                    else
                    {
                        readOnly = false;
                    }

                    valueCtrl.ReadOnly = readOnly;
                }, Child($"INPUT_{x}_FUNCTION"));

                // This is the complementary range (4.83 or later, excluding 4.90), where the
                // filter delay has its own control.
                if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 83) && Device.DeviceInfo.FirmwareVersion != new Version(4, 90))
                {
                    Child($"INPUT_{x}_FILTER_DELAY").OnFixedSetup((self, args) =>
                    {
                        var filterDelayCtrl = self as NumericControl;
                        var inputFunctionCtrl = args[0] as OptionsControl;
                        filterDelayCtrl.ReadOnly = inputFunctionCtrl.Value != (int)InputFunctionOptions.Filter;
                    }, Child($"INPUT_{x}_FUNCTION"));
                }

                Child($"INPUT_{x}_UNIT").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value != (int)InputFunctionOptions.LMS;
                }, Child($"INPUT_{x}_FUNCTION"));

                Child($"INPUT_{x}_FUNCTION").OnChangedByUserSetup(async (self, args) =>
                {
                    var inputFunctionCtrl = self as OptionsControl;
                    // Because && binds tighter than ||, CallDelay always forces the unit to
                    // Seconds, while Filter does so only on firmware 4.60 or later.
                    if (inputFunctionCtrl.Value == (int)InputFunctionOptions.CallDelay || Device.DeviceInfo.FirmwareVersion >= new Version(4, 60) && inputFunctionCtrl.Value == (int)InputFunctionOptions.Filter)
                    {
                        var unitCtrl = args[0] as OptionsControl;
                        unitCtrl.SetValue((int)InputUnitTypes.Seconds);
                        await WriteParameter(unitCtrl);
                    }

                    return true;
                }, Child($"INPUT_{x}_UNIT"));

                // Each function sets a range for the value, and an out-of-range value is replaced
                // and written to the device. For example, switching to Filter with a value of 500
                // sets it to 30. Functions not handled here leave Min and Max as they were.
                Child($"INPUT_{x}_FUNCTION").OnFixedSetup(async (self, args) =>
                {
                    var inputFunctionCtrl = (self as OptionsControl);
                    var valueCtrl = args[0] as NumericControl;

                    switch (inputFunctionCtrl.Value)
                    {
                        case (int)InputFunctionOptions.Filter:
                            valueCtrl.Min = 0;
                            valueCtrl.Max = 30;

                            if (valueCtrl.Value < valueCtrl.Min || valueCtrl.Value > valueCtrl.Max)
                            {
                                valueCtrl.SetValue(valueCtrl.Max);
                                await WriteParameter(valueCtrl);
                            }
                            break;
                        // With CallDelay, a value of 0 is out of the 1 to 60 range and is set to
                        // 60.
                        case (int)InputFunctionOptions.CallDelay:
                            valueCtrl.Min = 1;
                            valueCtrl.Max = 60;

                            if (valueCtrl.Value < valueCtrl.Min || valueCtrl.Value > valueCtrl.Max)
                            {
                                valueCtrl.SetValue(valueCtrl.Max);
                                await WriteParameter(valueCtrl);
                            }
                            break;
                        case (int)InputFunctionOptions.LMS:
                            valueCtrl.Min = 0;
                            valueCtrl.Max = 65535;

                            if (valueCtrl.Value < valueCtrl.Min || valueCtrl.Value > valueCtrl.Max)
                            {
                                // Unlike the other two cases, LMS resets an out-of-range value to
                                // Min, which is 0.
                                valueCtrl.SetValue(valueCtrl.Min);
                                await WriteParameter(valueCtrl);
                            }
                            break;
                    }
                }, Child($"INPUT_{x}_VALUE"));
            }

            // All six type controls are gathered first, so that each one's callback can receive
            // the whole set as args.
            List<OptionsControl> voiceStationTypes = new List<OptionsControl>();
            for (int x = 1; x <= 6; x++)
            {
                voiceStationTypes.Add(Child($"VOICE_STATION_{x}_TYPE") as OptionsControl);
            }

            for (int x = 1; x <= 6; x++)
            {
                OptionsControl self = voiceStationTypes[x - 1];

                // If any other voice station type has value 0, the subject gets the exc-car
                // options list; otherwise the last pass leaves it with the inc-car list.
                self.OnFixedSetup((subject, args) =>
                {
                    // Set the options list according to exc/inc car
                    foreach (OptionsControl arg in args)
                    {
                        // The args include the subject itself, so it is skipped when checking the
                        // other stations.
                        if (arg.Id == subject.Id)
                            continue;

                        if (arg.Value == 0)
                        {
                            (subject as OptionsControl).Options = Configuration.GetOptionsList("VOICE_STATION_TYPE_EXC_CAR_OPTIONS");
                            return;
                        }

                        (subject as OptionsControl).Options = Configuration.GetOptionsList("VOICE_STATION_TYPE_INC_CAR_OPTIONS");
                    }
                }, voiceStationTypes.ToArray());

                // The emergency bell and fire mode settings are read-only while this station's
                // type option value is 2.
                Child($"VOICE_STATION_{x}_EMERGENCY_BELL").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = ((args[0] as OptionsControl).Value == 2);
                }, Child($"VOICE_STATION_{x}_TYPE"));

                Child($"VOICE_STATION_{x}_FIRE_MODE").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value == 2;
                }, Child($"VOICE_STATION_{x}_TYPE"));
            }

            // The rules in this block are registered only for firmware 4.50 or later.
            if (Device.DeviceInfo.FirmwareVersion >= new Version(4, 50))
            {
                List<string> hotlineStringControls = new List<string>() { "FALLBACK_ALARM_DELAY", "DUAL_TEST_ALARMS" };
                foreach (string childName in hotlineStringControls)
                {
                    // Both controls become read-only when PSTN_GSM_FALLBACK is Disabled, which is
                    // value 0.
                    Child(childName).OnFixedSetup((self, args) =>
                    {
                        (self as ParameterBaseControl).ReadOnly = (args[0] as OptionsControl).Value == (int)FallbackModeOptions.Disabled;
                    }, Child("PSTN_GSM_FALLBACK"));
                }



                // The hours setting is editable only while TEST_ALARM_INTERVAL is 0; any nonzero
                // interval locks it.
                Child("TEST_ALARM_INTERVAL_HOURS").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = (args[0] as NumericControl).Value != 0;
                }, Child("TEST_ALARM_INTERVAL"));
            }


        }
    }
}
