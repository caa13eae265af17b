/*
 * Handles login and configuration mode for the MX3 product. There is no login command in either
 * direction, and configuration mode is entered and left with MX3Commands through the base class
 * helpers, without the password flow that MX3PlusModeHandlerService uses.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(MX3))]
    [ContextResolution(typeof(IConfigModeService), typeof(MX3))]
    public class MX3ModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        public MX3ModeHandlerService(IComIf comIf, IMessengerHub messengerHub) : base(comIf, messengerHub) { }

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
            return await EnterCommand(MX3Commands.EnterConfigMode, token);
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            // The false third argument matches MX2, S3000 and SL6; GL6, MX3Plus and SL6Plus pass
            // true.
            return await ExitCommand(MX3Commands.ExitConfigMode, token, false);
        }
    }
}
