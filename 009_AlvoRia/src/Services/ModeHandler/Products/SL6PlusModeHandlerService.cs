/*
 * Handles login and configuration mode for SL6Plus with the same shared-password flow as MX3Plus,
 * using SL6PlusCommands. EnterLoginMode stores the password through StorePasswwordCommand and the
 * password service, and EnterConfigMode resends the service's Password with a keep-alive. The one
 * difference is that a NotReady login result is reported as LoginDisabled.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.Password;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(SL6Plus))]
    [ContextResolution(typeof(IConfigModeService), typeof(SL6Plus))]
    public class SL6PlusModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        private IPasswordService passwordService;
        /// <summary>
        /// Same keep-alive command pairing as MX3Plus, with 20000 as the second argument.
        /// </summary>
        private readonly KeepAliveConfig keepAliveConfig = new KeepAliveConfig(SL6PlusCommands.KeepConfigModeAlive, 20000);

        public SL6PlusModeHandlerService(IComIf comIf, IMessengerHub messengerHub, IPasswordService passwordService) : base(comIf, messengerHub)
        {
            this.passwordService = passwordService;
        }

        public async Task<LoginResult> EnterLoginMode(String password, CancellationToken token)
        {
            LoginResult result = await StorePasswwordCommand(SL6PlusCommands.EnterConfigMode, SL6PlusCommands.ExitConfigMode, password, passwordService, token);

            // Example: NotReady from the store step reaches the caller as LoginDisabled; every
            // other result, success included, passes through unchanged.
            return result == LoginResult.NotReady
                ? LoginResult.LoginDisabled
                : result;
        }

        public Task<Boolean> ExitLoginMode(CancellationToken token)
        {
            return NoExitCommand();
        }

        public async Task<LoginResult> EnterConfigMode(CancellationToken token)
        {
            return await PasswordCommandWithKeepAlive(SL6PlusCommands.EnterConfigMode, passwordService.Password, keepAliveConfig, token);
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            return await ExitCommand(SL6PlusCommands.ExitConfigMode, token, true);
        }
    }
}
