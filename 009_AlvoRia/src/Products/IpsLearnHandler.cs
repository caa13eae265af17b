/*
 * Runs device position learning for IPS devices over a shared communication interface.
 * StartLearnAsync sends the start command and reports Started as Ok as soon as the send completes.
 * While subscribed, each incoming message with first byte 101 to 104 is answered with its matching
 * reply, and any corresponding event is raised only after that reply has been awaited.
 * StopLearnAsync sends nothing and only raises Cancelled. AwaitReadyToStart polls the device's
 * temperature once a second until it reports stable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using AlvoRia.Services.DevicePositionLearning;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(IDevicePositionLearningService), typeof(IPS))]
    public class IpsLearnHandler : IDevicePositionLearningService
    {
        /// <summary>
        /// Shared between outgoing commands and the MessageReceived subscription made in
        /// StartService.
        /// </summary>
        private IComIf comIf;

        public event EventHandler Cancelled;
        public event EventHandler Finished;
        public event EventHandler<int> FloorLearned;
        public event EventHandler<StartLearnReply> Started;

        public IpsLearnHandler(IComIf comIf)
        {
            this.comIf = comIf;
        }

        /// <summary>
        /// A reply that could not be sent is dropped, so the event after it is still raised.
        /// </summary>
        private async Task Reply(SerialDataCommand command)
        {
            try
            {
                await comIf.Send(command, CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This is async void, so each message is handled independently; Reply swallows send
        /// failures, so the events below are still raised.
        /// </summary>
        private async void ComIf_MessageReceived(object sender, SlProtocolMessage slProtocolMessage)
        {
            // A message whose first byte is not one of these four is ignored without a reply.
            switch (slProtocolMessage.Data[0])
            {
                case 101:
                    // Have to react on this, otherwise the next commands doesn't work.
                    await Reply(IpsCommands.HasConnection());
                    break;
                case 102:
                    await Reply(IpsCommands.FloorLearned());
                    // Byte 2 of the message is reported as the floor number, widened to int, so it
                    // lies in 0 to 255.
                    FloorLearned?.Invoke(this, (int)slProtocolMessage.Data[2]);
                    break;
                case 103:
                    await Reply(IpsCommands.LearnDone());
                    Finished?.Invoke(this, EventArgs.Empty);
                    break;
                case 104:
                    await Reply(IpsCommands.LearnCancel());
                    Cancelled?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        public Task StartService()
        {
            comIf.MessageReceived += ComIf_MessageReceived;
            return Task.FromResult(true);
        }

        public Task StopService()
        {
            comIf.MessageReceived -= ComIf_MessageReceived;
            return Task.FromResult(true);
        }

        public async Task StartLearnAsync(CancellationToken token)
        {
            await comIf.Send(IpsCommands.StartLearn(), token);
            // No answer from the device is awaited; if Send throws, the exception propagates and
            // Started is never raised.
            Started?.Invoke(this, StartLearnReply.Ok);
        }

        public Task StopLearnAsync(CancellationToken token)
        {
            // No command goes to the device; cancellation is reported locally and synchronously.
            Cancelled?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        public async Task AwaitReadyToStart(CancellationToken token)
        {
            // A phony interface reports ready at once, without polling.
            if (comIf.IsPhony)
                return;

            // The loop ends only when the response is stable; a cancelled token ends it by
            // throwing from SendReceive or Task.Delay instead.
            while (true)
            {
                // A new command is built on each pass, so GetResponse reads the reply to this
                // round trip only.
                var cmd = IpsCommands.GetTemperature();
                await comIf.SendReceive(cmd, token);

                var res = cmd.GetResponse();
                if (res.IsStable)
                    return;

                await Task.Delay(1000, token);
            }
        }
    }
}
