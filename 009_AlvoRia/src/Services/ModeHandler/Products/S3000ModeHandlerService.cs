/*
 * Handles login and configuration mode for the S3000 product. Login has no device command in
 * either direction; configuration mode is entered and left with S3000Commands through the base
 * class helpers, with no password or keep-alive.
 */
using Microsoft.Extensions.Logging;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(S3000))]
    [ContextResolution(typeof(IConfigModeService), typeof(S3000))]
    public class S3000ModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        public S3000ModeHandlerService(IComIf comIf, IMessengerHub messengerHub) : base(comIf, messengerHub) { }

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
            return await EnterCommand(S3000Commands.EnterConfigMode, token);
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            // The false third argument matches MX2, MX3 and SL6, while GL6, MX3Plus and SL6Plus
            // pass true.
            return await ExitCommand(S3000Commands.ExitConfigMode, token, false);
        }
    }
}
