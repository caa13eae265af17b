/*
 * Login, config and learn mode handling for FD1600 devices, assembled from the base class steps.
 * Login sends a password check and stores an accepted password in the shared password service.
 * Config and learn mode send that stored password with their own enter command, then start
 * keep-alive with their own settings, and both exits stop it. So EnterLoginMode has to succeed
 * before the other enter calls have a password to send. Leaving config mode also copies the main
 * mode and unit id from the configuration handler into the device info.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.Password;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.ModeHandler.Products
{
    /// <summary>
    /// Registers this one class as the login, config and learn mode service for the FD1600 product
    /// context.
    /// </summary>
    [ContextResolution(typeof(ILoginModeService), typeof(AlvoRia.Products.FD1600))]
    [ContextResolution(typeof(IConfigModeService), typeof(AlvoRia.Products.FD1600))]
    [ContextResolution(typeof(ILearnModeService), typeof(AlvoRia.Products.FD1600))]
    public class FD1600ConfigModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService, ILearnModeService
    {
        IPasswordService passwordService;
        IProduct product;
        ConfigurationHandler configHandler;

        /// <summary>
        /// Each mode gets its own keep-alive command and value: 20000 for config mode, 4000 for
        /// learn mode.
        /// </summary>
        private readonly KeepAliveConfig configModeKeepAliveConfig = new KeepAliveConfig(() => AlvoRia.Products.FD1600Commands.KeepConfigModeAlive(), 20000);
        private readonly KeepAliveConfig learnModeKeepAliveConfig = new KeepAliveConfig(() => AlvoRia.Products.FD1600Commands.LearnModeKeepAlive(), 4000);

        public FD1600ConfigModeHandlerService(IComIf comIf, IMessengerHub messengerHub, IProduct device,
            ConfigurationHandler configHandler, IPasswordService passwordService) : base(
            comIf, messengerHub)
        {
            this.product = device;
            this.configHandler = configHandler;
            this.passwordService = passwordService;
        }

        public async Task<LoginResult> EnterLoginMode(string password, CancellationToken token)
            => await PasswordCommand(() => AlvoRia.Products.FD1600Commands.PasswordCheck(), password, token, passwordService);

        /// <summary>
        /// Login mode has no exit command and always reports true.
        /// </summary>
        public Task<bool> ExitLoginMode(CancellationToken token)
             => NoExitCommand();

        /// <summary>
        /// Sends the password stored by EnterLoginMode. No password service is passed here, so the
        /// stored value is not rewritten.
        /// </summary>
        public async Task<LoginResult> EnterConfigMode(CancellationToken token)
            => await PasswordCommandWithKeepAlive(() => AlvoRia.Products.FD1600Commands.EnterConfigMode(), passwordService.Password, configModeKeepAliveConfig, token);

        public async Task<LoginResult> EnterLearnMode(CancellationToken token)
            => await PasswordCommandWithKeepAlive(() => AlvoRia.Products.FD1600Commands.EnterLearnMode(), passwordService.Password, learnModeKeepAliveConfig, token);

        public async Task<bool> ExitLearnMode(CancellationToken token)
            => await ExitCommand(() => AlvoRia.Products.FD1600Commands.ExitLearnMode(), token, true);

        public async Task<bool> ExitConfigMode(CancellationToken token)
        {
            // The exit result is ignored, so this method returns true once the command has been
            // sent.
            await ExitCommand(() => AlvoRia.Products.FD1600Commands.ExitConfigMode(), token, true);
            // The values are copied only when the device info is an FD1600DeviceInfo; any other
            // device info is left untouched.
            if (product.DeviceInfo is AlvoRia.Products.FD1600DeviceInfo productDevInfo)
            {
                // MAIN_MODE's numeric option value is cast to the MainMode enum, while UNIT_ID
                // contributes its list text rather than its value.
                productDevInfo.MainMode = (AlvoRia.Products.FD1600ConfigurationHandler.MainMode)configHandler.Child<OptionsControl>("MAIN_MODE").Value;
                productDevInfo.UnitId = configHandler.Child<OptionsControl>("UNIT_ID").ListText;
            }

            return true;
        }
    }
}
