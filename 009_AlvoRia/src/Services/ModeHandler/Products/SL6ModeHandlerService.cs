/*
 * Handles login and configuration mode for the SL6 product. Login has no device command either
 * way; configuration mode uses SL6Commands through the base class helpers, without the password
 * and keep-alive flow of SL6PlusModeHandlerService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(SL6))]
    [ContextResolution(typeof(IConfigModeService), typeof(SL6))]
    public class SL6ModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        public SL6ModeHandlerService(IComIf comIf, IMessengerHub messengerHub) : base(comIf, messengerHub) { }

        public Task<LoginResult> EnterLoginMode(string password, CancellationToken token)
        {
            return NoEnterCommand();
        }

        public Task<bool> ExitLoginMode(CancellationToken token)
        {
            return NoExitCommand();
        }

        public async Task<LoginResult> EnterConfigMode(CancellationToken token)
        {
            return await EnterCommand(SL6Commands.EnterConfigMode, token);
        }

        public async Task<bool> ExitConfigMode(CancellationToken token)
        {
            // The false third argument matches MX2, MX3 and S3000; GL6, MX3Plus and SL6Plus pass
            // true.
            return await ExitCommand(SL6Commands.ExitConfigMode, token, false);
        }
    }
}
