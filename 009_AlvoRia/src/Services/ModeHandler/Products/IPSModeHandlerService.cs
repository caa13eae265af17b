/*
 * Serves the IPS product as its login, configuration and learn mode handler. Only login talks to
 * the device: it sends the password with IpsCommands.PasswordVerification through the base class's
 * keep-alive helper. Leaving login publishes a stop message for the keep-alive service.
 * Configuration and learn mode have no enter or exit command of their own.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Products;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(IPS))]
    [ContextResolution(typeof(IConfigModeService), typeof(IPS))]
    [ContextResolution(typeof(ILearnModeService), typeof(IPS))]

    public class IPSModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService, ILearnModeService
    {
        /// <summary>
        /// Pairs IpsCommands.KeepAlive with 10000, against 2000 for the FDT handler and 20000 for
        /// MX3Plus and SL6Plus.
        /// </summary>
        private readonly KeepAliveConfig keepAliveConfig = new KeepAliveConfig(IpsCommands.KeepAlive, 10000);

        public IPSModeHandlerService(IComIf comIf, IMessengerHub messengerHub) : base(comIf, messengerHub) { }

        public async Task<LoginResult> EnterLoginMode(String password, CancellationToken token)
        {
            return await PasswordCommandWithKeepAlive(IpsCommands.PasswordVerification, password, keepAliveConfig, token);
        }

        public async Task<Boolean> ExitLoginMode(CancellationToken token)
        {
            messengerHub.Publish(this, new KeepAliveStopMessage());

            // Always reports true; whether the keep-alive loop actually stops depends on
            // KeepAlive's owner check.
            return await Task.FromResult(true);
        }

        public Task<LoginResult> EnterConfigMode(CancellationToken token)
        {
            return NoEnterCommand();
        }

        public Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            return NoExitCommand();
        }

        public Task<LoginResult> EnterLearnMode(CancellationToken token)
        {
            return NoEnterCommand();
        }

        public Task<Boolean> ExitLearnMode(CancellationToken token)
        {
            return NoExitCommand();
        }
    }
}
