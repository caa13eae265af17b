/*
 * Handles login and configuration mode for the FDT4, FDT5 and FDT7 products and their Octans
 * variants, all through FDT5Commands. Login sends the password check through the base class's
 * keep-alive helper, and leaving login publishes a stop message for the keep-alive service.
 * Configuration mode needs no enter command; leaving it soft-resets the device and then waits for
 * the idle-mode service to report idle.
 */
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Products;
using AlvoRia.Services.DeviceIdleMode;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace AlvoRia.Services.ModeHandler.Products
{
    [ContextResolution(typeof(ILoginModeService), typeof(FDT4))]
    [ContextResolution(typeof(IConfigModeService), typeof(FDT4))]
    [ContextResolution(typeof(ILoginModeService), typeof(FDT5))]
    [ContextResolution(typeof(IConfigModeService), typeof(FDT5))]
    [ContextResolution(typeof(ILoginModeService), typeof(FDT7))]
    [ContextResolution(typeof(IConfigModeService), typeof(FDT7))]
    [ContextResolution(typeof(ILoginModeService), typeof(FDT4Octans))]
    [ContextResolution(typeof(IConfigModeService), typeof(FDT4Octans))]
    [ContextResolution(typeof(ILoginModeService), typeof(FDT5Octans))]
    [ContextResolution(typeof(IConfigModeService), typeof(FDT5Octans))]
    [ContextResolution(typeof(ILoginModeService), typeof(FDT7Octans))]
    [ContextResolution(typeof(IConfigModeService), typeof(FDT7Octans))]
    public class FDTxModeHandlerService : ModeHandlerServiceBase, ILoginModeService, IConfigModeService
    {
        private IIdleModeService idleModeService;
        /// <summary>
        /// Built once per handler and reused for every login.
        /// </summary>
        private readonly KeepAliveConfig keepAliveConfig = new KeepAliveConfig(FDT5Commands.UpdatePasswordTimer, 2000);

        public FDTxModeHandlerService(IComIf comIf, IMessengerHub messengerHub, IIdleModeService idleModeService)
            : base(comIf, messengerHub)
        {
            this.idleModeService = idleModeService;
        }

        public async Task<LoginResult> EnterLoginMode(String password, CancellationToken token)
        {
            return await PasswordCommandWithKeepAlive(FDT5Commands.PasswordCheck, password, keepAliveConfig, token);
        }

        public async Task<Boolean> ExitLoginMode(CancellationToken token)
        {
            // KeepAlive acts on this stop only when this handler was also the sender of the start
            // message running its loop.
            messengerHub.Publish(this, new KeepAliveStopMessage());

            return await Task.FromResult(true);
        }

        public Task<LoginResult> EnterConfigMode(CancellationToken token)
        {
            return NoEnterCommand();
        }

        public async Task<Boolean> ExitConfigMode(CancellationToken token)
        {
            // The reset's response is not checked, so true is returned whenever both awaits
            // complete.
            await comIf.SendReceive(FDT5Commands.Reset(FDT5Commands.ResetOptions.SoftReset), token);
            await idleModeService.WaitTillIdle(token);

            return true;
        }
    }
}
