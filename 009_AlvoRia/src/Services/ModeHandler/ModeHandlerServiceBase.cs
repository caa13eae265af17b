/*
 * Shared steps for entering and leaving device modes over a serial communication interface. Each
 * step builds its command through a factory delegate, sends it with SendReceive and returns a
 * LoginResult or a bool. Password steps put the password on the command, send it, and map the
 * response state to a LoginResult. Keep-alive variants publish a start message on the messenger
 * hub, and an exit can publish a stop message first. Derived services combine these steps for each
 * mode.
 */
using System;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Data;
using System.Threading.Tasks;
using System.Threading;
using AlvoRia.Services.Password;

namespace AlvoRia.Services.ModeHandler
{
    public abstract class ModeHandlerServiceBase
    {
        protected IComIf comIf;
        protected IMessengerHub messengerHub;

        protected ModeHandlerServiceBase(IComIf comIf, IMessengerHub messengerHub)
        {
            this.comIf = comIf;
            this.messengerHub = messengerHub;
        }

        /// <summary>
        /// Enter step for modes that need no command: it completes at once with Ok.
        /// </summary>
        public async Task<LoginResult> NoEnterCommand()
            => await Task.FromResult(LoginResult.Ok);

        /// <summary>
        /// The response is not inspected, so the result is Ok whenever SendReceive returns without
        /// throwing.
        /// </summary>
        public async Task<LoginResult> EnterCommand(Func<SerialDataCommand> cmdFunc, CancellationToken token)
        {
            var cmd = cmdFunc();
            await comIf.SendReceive(cmd, token);
            return LoginResult.Ok;
        }

        /// <summary>
        /// The PasswordEntryCommand factory is accepted where a SerialDataCommand factory is
        /// expected through delegate covariance. EnterCommand only returns Ok, so the keep-alive
        /// start message is always published once the send succeeds.
        /// </summary>
        public async Task<LoginResult> EnterCommandWithKeepAlive(Func<PasswordEntryCommand> cmdFunc, CancellationToken token, KeepAliveConfig keepAliveConfig)
        {
            var res = await EnterCommand(cmdFunc, token).ConfigureAwait(false);
            messengerHub.Publish(this, new KeepAliveStartMessage(comIf, keepAliveConfig));
            return res;
        }

        public async Task<bool> NoExitCommand()
            => await Task.FromResult(true);

        public async Task<bool> ExitCommand(Func<SerialDataCommand> cmdFunc, CancellationToken token, bool stopKeepAlive = false)
        {
            // The stop request is published before the exit command is sent.
            if (stopKeepAlive)
            {
                messengerHub.Publish(this, new KeepAliveStopMessage());
            }
            var cmd = cmdFunc();
            await comIf.SendReceive(cmd, token).ConfigureAwait(false);
            return true;
        }

        public async Task<LoginResult> PasswordCommand(Func<PasswordEntryCommand> passCmdFunc, string password, CancellationToken token, IPasswordService passwordService = null)
        {
            // With a phony interface nothing is sent and the password service is left unchanged,
            // but the caller still gets Ok.
            if (comIf.IsPhony)
                return LoginResult.Ok;
            var passCmd = passCmdFunc();
            // The password is set on the command before sending, and the response is read back
            // from the same command object afterwards.
            passCmd.SetPassword(password);
            await comIf.SendReceive(passCmd, token).ConfigureAwait(false);
            var resp = passCmd.GetResponse();
            var state = resp.State;

            // The password is kept only after the device accepts it and only when a service is
            // passed. Later enter steps in derived services read it back from there.
            if (state == PasswordEntryResponse.States.Ok && passwordService != null)
            {
                passwordService.Password = password;
            }
            // A numeric cast: the response state passes through as the LoginResult with the same
            // underlying value.
            return (LoginResult)state;
        }

        public async Task<LoginResult> PasswordCommandWithKeepAlive(Func<PasswordEntryCommand> passCmdFunc, string password, KeepAliveConfig keepAliveConfig, CancellationToken token, IPasswordService passwordService = null)
        {

            var res = await PasswordCommand(passCmdFunc, password, token, passwordService).ConfigureAwait(false);
            // Unlike EnterCommandWithKeepAlive, keep-alive starts only after the password is
            // accepted.
            if (res == LoginResult.Ok)
            {
                messengerHub.Publish(this, new KeepAliveStartMessage(comIf, keepAliveConfig));
            }

            return res;
        }

        /// <summary>
        /// Checks and stores the password, then leaves the mode only if the check succeeded. The
        /// exit does not stop keep-alive, and its result is ignored.
        /// </summary>
        public async Task<LoginResult> StorePasswwordCommand(
            Func<PasswordEntryCommand> passCmdFunc,
            Func<SerialDataCommand> exitModeCmdFunc,
            string password,
            IPasswordService passwordService,
            CancellationToken token)
        {
            var res = await PasswordCommand(passCmdFunc, password, token, passwordService).ConfigureAwait(false);

            if (res == LoginResult.Ok)
            {
                await ExitCommand(exitModeCmdFunc, token).ConfigureAwait(false);
            }

            return res;
        }
    }
}
