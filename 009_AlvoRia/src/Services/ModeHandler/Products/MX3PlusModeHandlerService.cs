/*
 * Handles login and configuration mode for MX3Plus, where login and configuration share one
 * password. EnterLoginMode hands the password, both config-mode commands and the password service
 * to StorePasswwordCommand. EnterConfigMode later reads the password back from that service and
 * sends it with a keep-alive, so it depends on the service's Password having been set. Leaving
 * login sends nothing.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Products;
using AlvoRia.Services.Password;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(MX3Plus))]
    [ContextResolution(typeof(IConfigModeService), typeof(MX3Plus))]
    public class MX3PlusModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        private IPasswordService passwordService;
        /// <summary>
        /// Pairs MX3PlusCommands.KeepConfigModeAlive with 20000, the same value SL6Plus uses.
        /// </summary>
        private readonly KeepAliveConfig keepAliveConfig = new KeepAliveConfig(MX3PlusCommands.KeepConfigModeAlive, 20000);

        public MX3PlusModeHandlerService(IComIf comIf, IMessengerHub messengerHub, IPasswordService passwordService) : base(comIf, messengerHub)
        {
            this.passwordService = passwordService;
        }

        public async Task<LoginResult> EnterLoginMode(String password, CancellationToken token)
        {
            return await StorePasswwordCommand(MX3PlusCommands.EnterConfigMode, MX3PlusCommands.ExitConfigMode, password, passwordService, token);
        }

        public Task<Boolean> ExitLoginMode(CancellationToken token)
        {
            return NoExitCommand();
        }

        public async Task<LoginResult> EnterConfigMode(CancellationToken token)
        {
            return await PasswordCommandWithKeepAlive(MX3PlusCommands.EnterConfigMode, passwordService.Password, keepAliveConfig, token);
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            // Unlike entering, leaving sends no password and passes true as the third argument.
            return await ExitCommand(MX3PlusCommands.ExitConfigMode, token, true);
        }
    }
}
