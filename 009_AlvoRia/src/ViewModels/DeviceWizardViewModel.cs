/*
 * Runs a step-by-step configuration wizard for a device on top of DeviceConfigViewModel, walking
 * the wizard's Step graph instead of the full configuration tree. OnPrepare initializes the
 * wizard, starts at its trunk and runs the base preparation. After a one-second delay it prompts
 * for a factory reset. Each Next validates the current step, writes its values to the unit unless
 * the connection is phony, and pushes the following step; going back restores the popped step.
 * When no next step remains, the user is told the wizard is finished and configuration mode is
 * exited.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions.IEnumerable;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Configuration.Wizard;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.Email;
using AlvoRia.Services.IO;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using AlvoRia.Services.UserDialogs;
using AlvoRia.ViewModels.BitMaskPicker;
using AlvoRia.ViewModels.Extensions.PasswordPrompt;

namespace AlvoRia.ViewModels
{
    [ViewModelPresentation(PrimaryTextKey = "CONFIGURATION_WIZARD", SubTextKey = "CONFIGURATION_WIZARD_DESCRIPTION", Image = "ic_feature_wizard")]
    public class DeviceWizardViewModel : DeviceConfigViewModel
    {
        public string Title { get => device.DeviceInfo.ProductInfo.Name + " " + localizer["WIZARD"]; }
        public bool IsNavigationBarVisible => false;

        /// <summary>
        /// The step whose items are shown, validated and synced. It becomes null only when
        /// EnterNextStep runs past the last step.
        /// </summary>
        private Step currentStep;
        private Wizard wizard;

        public DeviceWizardViewModel(
            ILogger logger,
            IDeviceSoundIndexService deviceSoundIndexService,
            IConfigModeService configModeHandler,
            ILoginModeService loginModeHandler,
            IComIf comIf,
            IUserDialogs userDialogs,
            IProduct device,
            Wizard wizard,
            ConfigurationHandler configurationHandler,
            ILocalizer localizer,
            IIdleModeService idleModeService,
            IMessengerHub messengerHub,
            IEConnectMobileClientApi eConnectApi,
            IChangeLogFileSystemCache changeLogFileSystemCache,
            ISettingsService settingsService,
            IFileSystemService fileSystemService,
            IUserService userService,
            IEmailService emailService,
            BitMaskPickerViewModel bitMaskPickerViewModel,
            ColorPickerViewModel colorPickerViewModel,
            IndexFileBrowserViewModel indexFileBrowserViewModel
        ) : base(
            deviceSoundIndexService,
            configModeHandler,
            loginModeHandler,
            configurationHandler,
            localizer,
            messengerHub,
            idleModeService,
            eConnectApi,
            logger,
            userDialogs,
            comIf,
            device,
            changeLogFileSystemCache,
            settingsService,
            fileSystemService,
            userService,
            emailService,
            bitMaskPickerViewModel,
            colorPickerViewModel,
            indexFileBrowserViewModel)
        {
            this.wizard = wizard;
        }

        protected override void OnResume()
        {
            // Removing the handler before adding it stops it from piling up across repeated
            // resumes.
            configurationHandler.ConfigurationItemChanged -= ConfigurationHandler_ConfigurationItemChanged;
            configurationHandler.ConfigurationItemChanged += ConfigurationHandler_ConfigurationItemChanged;
        }

        protected override void OnStopping()
        {
            configurationHandler.ConfigurationItemChanged -= ConfigurationHandler_ConfigurationItemChanged;
        }

        /// <summary>
        /// Follows the same entry rule as the storage screen: a single retry after a successful
        /// password prompt, and any result other than Ok is thrown as OperationCanceledException.
        /// The item-changed handler is attached before the first attempt.
        /// </summary>
        protected override async Task EnterConfigurationMode(CancellationToken cancellationToken)
        {
            configurationHandler.ConfigurationItemChanged += ConfigurationHandler_ConfigurationItemChanged;

            var loginResult = await configModeHandler.EnterConfigMode(cancellationToken).ConfigureAwait(false);
            if (loginResult == LoginResult.PasswordRequired)
            {
                var result = await this.EnterPasswordProtectedMode(loginModeHandler, localizer, userDialogs).ConfigureAwait(false);
                if (!result.Success)
                {
                    throw new OperationCanceledException();
                }

                loginResult = await configModeHandler.EnterConfigMode(cancellationToken).ConfigureAwait(false);
            }

            if (loginResult != LoginResult.Ok)
            {
                throw new OperationCanceledException();
            }
        }

        protected override async void OnPrepare()
        {
            logger.LogInformation("Entering configuration wizard");
            // The wizard is initialized and currentStep is set to its trunk before the base
            // preparation runs.
            wizard.Initialize();
            currentStep = wizard.Trunk;
            base.OnPrepare();

            await Task.Delay(1000);
            await PromptFactoryReset();
        }

        protected override void PopulateRoot()
        {
            currentStep = wizard.Trunk;
            PopulateSubgroup(currentStep);
        }

        /// <summary>
        /// Input errors block the move and show a toast. On a real connection, the step's values
        /// are synced to the unit under a loading dialog before the wizard moves on.
        /// </summary>
        public async void OnNextClicked()
        {
            if (currentStep != null && currentStep.HasInputErrors())
            {
                userDialogs.ErrorToast(localizer["INVALID_INPUT"]);
                return;
            }

            if (currentStep == null)
            {
                return;
            }

            if (!comIf.IsPhony)
            {
                using (userDialogs.Loading())
                {
                    await currentStep.SyncMobile2Unit(configurationHandler);
                }
            }

            EnterNextStep();
        }

        /// <summary>
        /// ProcessInput runs before the next step is chosen. A non-null result from
        /// GetNextStepAsync takes precedence over GetNextStep. If both give null, the wizard
        /// finishes; otherwise the new step is pushed as a group.
        /// </summary>
        private async void EnterNextStep()
        {
            currentStep.ProcessInput();

            var nextStep = await currentStep.GetNextStepAsync();
            if (nextStep != null)
            {
                currentStep = nextStep;
            }
            else
            {
                currentStep = currentStep.GetNextStep();
            }

            if (currentStep == null)
            {
                HandleFinish();
            }
            else
            {
                PushGroup("", currentStep);
            }
        }

        /// <summary>
        /// When the popped-to group is a Step, it becomes current again so that Next continues from
        /// there.
        /// </summary>
        protected override void GroupDidPop(object newGroup)
        {
            base.GroupDidPop(newGroup);
            if (newGroup is Step newStep)
            {
                currentStep = newStep;
            }
        }

        protected async void HandleFinish()
        {
            await userDialogs.AlertAsync(localizer["WIZARD_FINISHED"], localizer["FINISHED"]);
            await ExitConfigurationMode();
        }

        /// <summary>
        /// For a Step, it builds the step's UI and records the step's parameter controls as the
        /// handler's current items. It then reads their values from the device using a default
        /// token.
        /// </summary>
        protected override async Task GetGroupReady(object obj, bool ignoreErrorDiag)
        {
            if (obj is Step step)
            {
                step.BuildUi(configurationHandler);
                var itemsInGroup = GetCurrentItems().Where(x => x is ParameterBaseControl).Select(x => x as ParameterBaseControl).ToList();

                configurationHandler.CurrentStepItems = itemsInGroup;

                await configurationHandler.ReadParametersInListFromDevice(itemsInGroup, default);
            }
        }

        /// <summary>
        /// Clears WizardName on every parameter control in the whole configuration tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            configurationHandler.Configuration.Trunk.ItemsAndSubitems
                .Where(item => item is ParameterBaseControl)
                .Cast<ParameterBaseControl>()
                .ForEach(item => item.WizardName = null);
        }

        /// <summary>
        /// Reads currentStep, so a current step is required. Only items whose UiItem is a
        /// ConfigurationItem are returned.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<ConfigurationItem> GetCurrentItems()
        {
            return currentStep.Items.Where(x => x.UiItem is ConfigurationItem).Select(x => x.UiItem as ConfigurationItem);
        }
    }
}
