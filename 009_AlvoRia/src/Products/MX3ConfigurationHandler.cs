/*
 * Supplies the configuration handler for MX3 devices. The number of inputs is derived from the
 * device's firmware and hardware versions. SetupParameters wires one or two sets of INPUT_n
 * controls to their INPUT_n_FUNCTION option, alongside the phone-number rules tied to HOTLINE and
 * each call type. ExecuteFactoryDefaultCommand sends Heab and then EN81_21_Eng, in that order, and
 * ignores its param.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(ConfigurationHandler), typeof(MX3))]
    public class MX3ConfigurationHandler : ConfigurationHandler
    {
        /// <summary>
        /// Both thresholds must be met before a second input is configured, and Version compares
        /// them component by component.
        /// </summary>
        readonly Version input2ImplementedFirmwareVersion = new(1, 4);
        readonly Version input2ImplementedHardwareVersion = new (4, 0);

        /// <summary>
        /// Yields 2 only when firmware is at least 1.4 and hardware at least 4.0, else 1. For
        /// example, firmware 1.10 on hardware 4.0 gives 2, since minor 10 exceeds 4, while firmware
        /// 2.0 on hardware 3.9 gives 1.
        /// </summary>
        int InputCount =>
            Device.DeviceInfo.FirmwareVersion >= input2ImplementedFirmwareVersion && Device.DeviceInfo.HardwareVersion >= input2ImplementedHardwareVersion ? 2 : 1;

        public MX3ConfigurationHandler(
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
            ISettingsService settingsService) : base(comIf, config, device, soundIndexService, logger, messengerHub, changeLogFileSystemCache, eConnectApi, localizer, fileSystemService, userService, userDialogs, settingsService)
        {

        }

        /// <summary>
        /// The param is not used because both commands are fixed. Each SendReceive is awaited
        /// before the next, so Heab always precedes EN81_21_Eng.
        /// </summary>
        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            var setHeabCommand = MX3Commands.FactoryDefault(MX3Commands.FactoryDefaultSetting.Heab);
            await ComIf.SendReceive(setHeabCommand, cancellationToken);

            var setCommand = MX3Commands.FactoryDefault(MX3Commands.FactoryDefaultSetting.EN81_21_Eng);
            await ComIf.SendReceive(setCommand, cancellationToken);
        }

        protected override void SetupParameters()
        {
            // The same phone rules as in the other handlers apply: each id is read-only while
            // HOTLINE is on, and its _CPC number is editable only for call type 3.
            new List<string> { "PHONE_NUMBER_1", "PHONE_NUMBER_2", "PHONE_NUMBER_3", "PHONE_NUMBER_4", "LMS_ALARM", "TEST_ALARM" }.ForEach(id =>
                {
                    Child(id).OnFixedSetup((self, args) =>
                    {
                        (self as StringControl).ReadOnly = (args[0] as BoolControl).Value;
                    }, Child("HOTLINE"))
                    ;
                Child($"{id}_CPC").OnFixedSetup((self, args) =>
                {
                    (self as NumericControl).ReadOnly = !((args[0] as OptionsControl).Value == 3);
                }, Child($"{id}_CALL_TYPE"));
                });

            // InputCount is evaluated again at every loop test, reading the device info each time.
            // With one input, only the INPUT_1 controls get callbacks.
            for (var inputIndex = 1; inputIndex <= InputCount; inputIndex++)
            {
                // The LMS code is editable only when this input's function is 2.
                Child($"INPUT_{inputIndex}_LMS_CODE").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = !((args[0] as OptionsControl).Value == 2);
                }, Child($"INPUT_{inputIndex}_FUNCTION"));

                // The value field is editable for function 1, 2 or 4. It is capped at 65535 for
                // function 2 and at 30 otherwise; for example, function 1 gives an editable field
                // with maximum 30.
                Child($"INPUT_{inputIndex}_VALUE").OnFixedSetup((self, args) =>
                {
                    var unit = self as NumericControl;
                    var function = args[0] as OptionsControl;
                    unit.ReadOnly = !(function.Value == 1 || function.Value == 2 || function.Value == 4);
                    unit.Max = function.Value == 2 ? 65535ul : 30ul;
                }, Child($"INPUT_{inputIndex}_FUNCTION"));

                // The unit follows the same rule as the LMS code: it is editable only for function
                // 2.
                Child($"INPUT_{inputIndex}_UNIT").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = !((args[0] as OptionsControl).Value == 2);
                }, Child($"INPUT_{inputIndex}_FUNCTION"));

                // When the user changes this input's function to 1 or 4, its unit is set to 1 and
                // passed to WriteParameter. Every path returns true.
                Child($"INPUT_{inputIndex}_FUNCTION").OnChangedByUserSetup(async (self, args) =>
                {
                    if((self as OptionsControl).Value == 1 || (self as OptionsControl).Value == 4)
                    {
                        var unit = args[0] as OptionsControl;
                        unit.SetValue(1);
                        await WriteParameter(unit);
                    }
                    return true;
                }, Child($"INPUT_{inputIndex}_UNIT"));
            }
        }
    }
}
