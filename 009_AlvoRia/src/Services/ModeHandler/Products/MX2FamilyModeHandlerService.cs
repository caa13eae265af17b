/*
 * Serves SL1, SL2 and MX2 with one handler, since all three share MX2FamilyCommands. Login mode
 * has no command either way. Configuration mode sends the family's enter and exit commands through
 * the base class helpers, with no password or keep-alive.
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
    [ContextResolution(typeof(ILoginModeService), typeof(SL1))]
    [ContextResolution(typeof(IConfigModeService), typeof(SL1))]
    [ContextResolution(typeof(ILoginModeService), typeof(SL2))]
    [ContextResolution(typeof(IConfigModeService), typeof(SL2))]
    [ContextResolution(typeof(ILoginModeService), typeof(MX2))]
    [ContextResolution(typeof(IConfigModeService), typeof(MX2))]
    public class MX2FamilyModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        public MX2FamilyModeHandlerService(IComIf comIf, IMessengerHub messengerHub) : base(comIf, messengerHub) { }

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
            return await EnterCommand(MX2FamilyCommands.EnterConfigMode, token);
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            // Passes false as the third argument, like MX3, S3000 and SL6, whereas GL6, MX3Plus
            // and SL6Plus pass true.
            return await ExitCommand(MX2FamilyCommands.ExitConfigMode, token, false);
        }
    }
}
