/*
 * Maps the GL6 product's login and configuration mode services to one handler. Login has no device
 * command in either direction, while configuration mode sends GL6Commands.EnterConfigMode and
 * ExitConfigMode through the base class helpers.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products.GL6;
using AlvoRia.Services.DeviceCommands.Products;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(GL6))]
    [ContextResolution(typeof(IConfigModeService), typeof(GL6))]
    public class GL6ModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        public GL6ModeHandlerService(IComIf comIf, IMessengerHub messengerHub) : base(comIf, messengerHub) { }

        public Task<LoginResult> EnterLoginMode(String password, CancellationToken token)
        {
            return NoEnterCommand();
        }

        public Task<Boolean> ExitLoginMode(CancellationToken token)
        {
            return NoExitCommand();
        }

        public async Task<LoginResult> EnterConfigMode(CancellationToken token)
        {
            return await EnterCommand(GL6Commands.EnterConfigMode, token);
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            // The third argument is true here, as for MX3Plus and SL6Plus, while MX2, MX3, S3000
            // and SL6 pass false.
            return await ExitCommand(GL6Commands.ExitConfigMode, token, true);
        }
    }
}
