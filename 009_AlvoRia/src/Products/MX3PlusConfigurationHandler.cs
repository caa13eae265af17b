/*
 * Supplies the configuration handler for MX3Plus devices. It works like the MX3 handler, but its
 * firmware threshold for the second input differs. Whether there are one or two inputs depends on
 * both firmware and hardware versions. SetupParameters then binds each input's LMS code, value and
 * unit to its function option, and adds the phone-number rules. ExecuteFactoryDefaultCommand sends
 * Heab, then EN81_21_Eng, and ignores its param.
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
    [ContextResolution(typeof(ConfigurationHandler), typeof(MX3Plus))]
    public class MX3PlusConfigurationHandler : ConfigurationHandler
    {
        /// <summary>
        /// The firmware threshold is 1.40, not 1.4 as for MX3. Version compares minor numbers as
        /// integers, so firmware 1.4 or 1.39 stays below it and yields a single input.
        /// </summary>
        readonly Version input2ImplementedFirmwareVersion = new (1, 40);
        readonly Version input2ImplementedHardwareVersion = new (4, 0);

        /// <summary>
        /// Yields 2 only when firmware is at least 1.40 and hardware at least 4.0. For example,
        /// firmware 1.40 on hardware 4.1 gives 2, while firmware 1.41 on hardware 3.0 gives 1.
        /// </summary>
        int InputCount =>
            Device.DeviceInfo.FirmwareVersion >= input2ImplementedFirmwareVersion && Device.DeviceInfo.HardwareVersion >= input2ImplementedHardwareVersion ? 2 : 1;

        public MX3PlusConfigurationHandler(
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
        /// Both commands are fixed and sent one after the other. The second is sent only once the
        /// first SendReceive has completed, and cancellation applies to both.
        /// </summary>
        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            var setHeabCommand = MX3PlusCommands.FactoryDefault(MX3PlusCommands.FactoryDefaultSetting.Heab);
            await ComIf.SendReceive(setHeabCommand, cancellationToken);

            var setCommand = MX3PlusCommands.FactoryDefault(MX3PlusCommands.FactoryDefaultSetting.EN81_21_Eng);
            await ComIf.SendReceive(setCommand, cancellationToken);
        }

        protected override void SetupParameters()
        {
            // Each listed field is read-only while HOTLINE is on, and its _CPC number can be
            // edited only when the matching call type is 3.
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

            // The loop bound comes from InputCount, which is evaluated at each test; on older
            // firmware or hardware only INPUT_1 is wired.
            for (var inputIndex = 1; inputIndex <= InputCount; inputIndex++)
            {
                // The LMS code can be edited only when this input's function value is 2.
                Child($"INPUT_{inputIndex}_LMS_CODE").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = !((args[0] as OptionsControl).Value == 2);
                }, Child($"INPUT_{inputIndex}_FUNCTION"));

                // The value is editable for function 1, 2 or 4, with a maximum of 65535 when the
                // function is 2 and 30 otherwise; for example, function 2 allows values up to
                // 65535.
                Child($"INPUT_{inputIndex}_VALUE").OnFixedSetup((self, args) =>
                {
                    var unit = self as NumericControl;
                    var function = args[0] as OptionsControl;
                    unit.ReadOnly = !(function.Value == 1 || function.Value == 2 || function.Value == 4);
                    unit.Max = function.Value == 2 ? 65535ul : 30ul;
                }, Child($"INPUT_{inputIndex}_FUNCTION"));

                // The unit is read-only unless the function value is 2.
                Child($"INPUT_{inputIndex}_UNIT").OnFixedSetup((self, args) =>
                {
                    (self as ParameterBaseControl).ReadOnly = !((args[0] as OptionsControl).Value == 2);
                }, Child($"INPUT_{inputIndex}_FUNCTION"));

                // A user choice of function 1 or 4 resets this input's unit to 1 and hands it to
                // WriteParameter. Other values leave the unit alone, and true is returned in both
                // cases.
                Child($"INPUT_{inputIndex}_FUNCTION").OnChangedByUserSetup(async (self, args) =>
                {
                    if ((self as OptionsControl).Value == 1 || (self as OptionsControl).Value == 4)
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
