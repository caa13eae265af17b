/*
 * Supplies one configuration handler shared by the MX2, SL2 and SL1 products.
 * ExecuteFactoryDefaultCommand sends two factory-default commands over the communication
 * interface: Heab first, then the requested setting. SetupParameters links dependent controls to
 * the controls that decide their state. The phone-related fields follow HOTLINE and their call
 * types, and the three input fields follow INPUT_FUNCTION. A user change of INPUT_FUNCTION may
 * also reset the unit and write it.
 */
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
    /// <summary>
    /// One class serves three product types, so a change here affects MX2, SL2 and SL1 alike.
    /// </summary>
    [ContextResolution(typeof(ConfigurationHandler), typeof(MX2))]
    [ContextResolution(typeof(ConfigurationHandler), typeof(SL2))]
    [ContextResolution(typeof(ConfigurationHandler), typeof(SL1))]
    public class MX2FamilyConfigurationHandler : ConfigurationHandler
    {
        public MX2FamilyConfigurationHandler(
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
        /// Both sends are awaited in turn, so the second command goes out only after the first
        /// SendReceive has completed, and the token can cancel either step.
        /// </summary>
        protected override async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            var setHeabCommand = MX2FamilyCommands.FactoryDefault(MX2FamilyCommands.FactoryDefaultSetting.Heab);
            await ComIf.SendReceive(setHeabCommand, cancellationToken);

            // A null param falls back to EN81_21_Eng. Any other value goes through ToString before
            // ParseEnum, so the caller may pass the setting itself or its name as text.
            var actualParam = param ?? MX2FamilyCommands.FactoryDefaultSetting.EN81_21_Eng;
            var setCommand = MX2FamilyCommands.FactoryDefault(actualParam.ToString().ParseEnum<MX2FamilyCommands.FactoryDefaultSetting>());
            await ComIf.SendReceive(setCommand, cancellationToken);
        }

        protected override void SetupParameters()
        {
            // Each of the six ids has matching _CPC and _CALL_TYPE children. The string control
            // becomes read-only while the HOTLINE switch is on. A child of another type makes `as`
            // return null, and the assignment then throws.
            new List<string> { "PHONE_NUMBER_1", "PHONE_NUMBER_2", "PHONE_NUMBER_3", "PHONE_NUMBER_4", "LMS_ALARM", "TEST_ALARM" }.ForEach(id =>
            {
                Child(id).OnFixedSetup((self, args) =>
                {
                    (self as StringControl).ReadOnly = (args[0] as BoolControl).Value;
                }, Child("HOTLINE"))
                    ;
                // The _CPC number is editable only when its call type option is 3; for any other
                // option value it is read-only.
                Child($"{id}_CPC").OnFixedSetup((self, args) =>
                {
                    (self as NumericControl).ReadOnly = !((args[0] as OptionsControl).Value == 3);
                }, Child($"{id}_CALL_TYPE"));
            });

            // Order matters: the callbacks below pick their behaviour by list position, and index
            // 1 is INPUT_VALUE.
            var inputIds = new List<string> { "INPUT_LMS_CODE", "INPUT_VALUE", "INPUT_UNIT" };
            inputIds.ForEach(inputId =>
            {
                // IndexOf runs once per id, outside the callback, so each callback keeps its own
                // position. The ids are distinct, so the position is exact.
                var index = inputIds.IndexOf(inputId);
                Child(inputIds[index]).OnFixedSetup((self, args) =>
                {
                    var functionValue = (args[0] as OptionsControl).Value;
                    var parameter = self as ParameterBaseControl;
                    if (index == 1)
                    {
                        // INPUT_VALUE is editable for function 1, 2 or 4. Its upper limit is 65535
                        // for function 2 and 30 otherwise; for example, function 4 gives an
                        // editable field capped at 30.
                        parameter.ReadOnly = !(functionValue == 1 || functionValue == 2 || functionValue == 4);
                        (parameter as NumericControl).Max = functionValue == 2 ? 65535ul : 30ul;
                    }
                    else
                    {
                        // INPUT_LMS_CODE and INPUT_UNIT are editable only for function 2.
                        parameter.ReadOnly = (functionValue != 2);
                    }
                }, Child("INPUT_FUNCTION"));
            });

            // Runs on a user change of INPUT_FUNCTION, with INPUT_UNIT passed as args[0].
            Child("INPUT_FUNCTION").OnChangedByUserSetup(async (self, args) =>
            {
                var unit = args[0] as OptionsControl;
                var function = self as OptionsControl;
                // For function 1 or 4 the unit is forced to 1 and handed to WriteParameter; for
                // other values it is left as it was.
                if (function.Value == 1 || function.Value == 4)
                {
                    unit.SetValue(1);
                    await WriteParameter(unit);
                }

                // True is returned on every path, including when the unit is untouched.
                return true;
            }, Child(inputIds[2]))
            ;
        }
    }
}
