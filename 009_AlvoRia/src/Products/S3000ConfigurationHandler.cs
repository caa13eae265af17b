/*
 * Supplies the configuration handler for S3000 devices. ExecuteFactoryDefaultCommand sends Heab
 * and then EN81_21_Eng, ignoring its param. SetupParameters applies the phone-number rules tied to
 * HOTLINE and each call type. Only on firmware 1.30 or later does it also wire two fixed inputs,
 * each with LMS code, value and unit controls that follow INPUT_n_FUNCTION. Unlike the MX3
 * handlers, it checks no hardware version and reacts to no user change of the function.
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
    [ContextResolution(typeof(ConfigurationHandler), typeof(S3000))]
    public class S3000ConfigurationHandler : ConfigurationHandler
    {

        public S3000ConfigurationHandler(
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
        /// The param is ignored. Heab is sent and awaited first, then EN81_21_Eng, so the order is
        /// always the same.
        /// </summary>
        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            var setHeabCommand = S3000Commands.FactoryDefault(S3000Commands.FactoryDefaultSetting.Heab);
            await ComIf.SendReceive(setHeabCommand, cancellationToken);

            var setCommand = S3000Commands.FactoryDefault(S3000Commands.FactoryDefaultSetting.EN81_21_Eng);
            await ComIf.SendReceive(setCommand, cancellationToken);
        }

        protected override void SetupParameters()
        {
            // The phone fields lock while HOTLINE is on, and each _CPC number is editable only for
            // call type 3.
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

            // Below firmware 1.30 no input callbacks are registered at all; for example, firmware
            // 1.29 skips the block.
            if (Device.DeviceInfo.FirmwareVersion >= new Version(1, 30))
            {
                // Always exactly two inputs here, whatever the hardware.
                for (int inputIndex = 1; inputIndex <= 2; inputIndex++)
                {
                    // A new list is built per input, and the callbacks capture it. Position 1 in
                    // it is always that input's VALUE id.
                    var inputIds = new List<string>
                    {
                        $"INPUT_{inputIndex}_LMS_CODE",
                        $"INPUT_{inputIndex}_VALUE",
                        $"INPUT_{inputIndex}_UNIT",
                    };

                    foreach (var inputId in inputIds)
                    {
                        // All three controls depend on this input's FUNCTION option, which arrives
                        // as args[0].
                        Child(inputId).OnFixedSetup((self, args) =>
                        {
                            var functionValue = (args[0] as OptionsControl).Value;

                            // IndexOf runs inside the callback and selects only the VALUE control
                            // for the limit change. The read-only rule after this block then
                            // applies to all three controls: editable only for function 2.
                            if (inputIds.IndexOf(inputId) == 1)
                            {
                                var valueParam = self as NumericControl;
                                if (functionValue == 2)
                                {
                                    // Function 2 raises the value's maximum to 65535.
                                    valueParam.Max = 65535;
                                }
                                else
                                {
                                    // Every other function keeps the maximum at 30, and the value
                                    // also stays read-only.
                                    valueParam.Max = 30;
                                }
                            }

                            (self as ParameterBaseControl).ReadOnly = !(functionValue == 2);
                        }, Child($"INPUT_{inputIndex}_FUNCTION"));
                    }
                }
            }
        }
    }
}
