/*
 * Runs device position learning for the FD1600 over a shared communication interface, with
 * outcomes reported through events. StartService subscribes to incoming messages, and
 * StartLearnAsync only sends the start command. The device's reply arrives later as a message
 * whose first byte is 210: byte 2 selects the action and byte 3 carries its option. These replies
 * raise Started, FloorLearned, Finished or Cancelled. StartService must be called before
 * StartLearnAsync, or the replies go unhandled and no Started event is raised. StopLearnAsync
 * sends a cancel and raises Cancelled itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DevicePositionLearning;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(IDevicePositionLearningService), typeof(Products.FD1600))]
    public class FD1600LearnHandler : IDevicePositionLearningService
    {
        /// <summary>
        /// Used both to send commands and, once StartService has subscribed, to receive the
        /// device's replies.
        /// </summary>
        private IComIf comIf;

        public event EventHandler Cancelled;
        public event EventHandler Finished;
        public event EventHandler<StartLearnReply> Started;
        /// <summary>
        /// The floor value is the raw option byte widened to int, so it always lies in 0 to 255.
        /// </summary>
        public event EventHandler<int> FloorLearned;

        public FD1600LearnHandler(IComIf comIf)
        {
            this.comIf = comIf;
        }

        /// <summary>
        /// The device's mode command is acknowledged before Finished or Cancelled is raised. Modes
        /// other than Stop and Cancel are only acknowledged.
        /// </summary>
        async private void HandleLearnModeCommandAnswer(Products.FD1600Commands.LearnModes mode)
        {
            // Because the method is async void, callers continue before the acknowledgement is
            // sent, and no exception reaches them.
            try
            {
                await comIf.Send(Products.FD1600Commands.LearnAck(Products.FD1600Commands.LearnAnswerOptions.Ack), CancellationToken.None);
            }
            catch (Exception)
            {
                // The learn mode outcome is still reported below even if the acknowledgement could not be sent.
            }

            switch (mode)
            {
                case Products.FD1600Commands.LearnModes.Stop:
                    Finished?.Invoke(this, EventArgs.Empty);
                    break;
                case Products.FD1600Commands.LearnModes.Cancel:
                    Cancelled?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        private void HandleStartLearnAnswer(Products.FD1600Commands.LearnAnswerOptions option)
        {
            // The mapping is Ack to Ok and Wait to Wait; any other byte, including one with no
            // enum member, becomes Failed.
            switch (option)
            {
                case Products.FD1600Commands.LearnAnswerOptions.Ack:
                    Started?.Invoke(this, StartLearnReply.Ok);
                    break;
                case Products.FD1600Commands.LearnAnswerOptions.Wait:
                    Started?.Invoke(this, StartLearnReply.Wait);
                    break;
                default:
                    Started?.Invoke(this, StartLearnReply.Failed);
                    break;
            }
        }

        private void HandleSetLearnModeAnswer(Products.FD1600Commands.LearnModeAction action, byte option)
        {
            switch (action)
            {
                case Products.FD1600Commands.LearnModeAction.Command:
                    // The raw byte is cast without validation, so a value with no enum member
                    // matches no case in HandleLearnModeCommandAnswer and is only acknowledged.
                    var learnMode = (Products.FD1600Commands.LearnModes)option;
                    // This call is not awaited; it returns at its first await, so the event may be
                    // raised after this handler has returned.
                    HandleLearnModeCommandAnswer(learnMode);
                    break;

                case Products.FD1600Commands.LearnModeAction.FloorLearnt:
                    FloorLearned?.Invoke(this, (int)option);
                    break;

                case Products.FD1600Commands.LearnModeAction.Answer:
                    var answerOption = (Products.FD1600Commands.LearnAnswerOptions)option;
                    HandleStartLearnAnswer(answerOption);
                    break;
            }
        }

        private void ComIf_MessageReceived(object sender, SlProtocolMessage slProtocolMessage)
        {
            // Only messages with first byte 210 are handled; every other message is ignored.
            if (slProtocolMessage.Data[0] != 210)
                return;

            switch (slProtocolMessage.Data[0])
            {
                case 210: // Learn Start
                    // Byte 1 is not read; bytes 2 and 3 are assumed present.
                    var commandType = (Products.FD1600Commands.LearnModeAction)slProtocolMessage.Data[2];
                    var option = slProtocolMessage.Data[3];
                    HandleSetLearnModeAnswer(commandType, option);

                    break;
            }
        }

        public Task StartService()
        {
            // Subscribing twice without StopService would attach the handler twice, so each event
            // would be raised twice per message.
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
            // The Started event is not raised here; it follows only when the device sends an
            // Answer message.
            var cmd = Products.FD1600Commands.LearnSetMode(Products.FD1600Commands.LearnModes.Start);
            // We will get the answer in the events above later (Task when Started event is fired)
            await comIf.Send(cmd, token);
        }

        public async Task StopLearnAsync(CancellationToken token)
        {
            // With a phony interface, no command is sent and cancellation is reported at once.
            if (comIf.IsPhony)
            {
                Cancelled?.Invoke(this, EventArgs.Empty);
                return;
            }

            // If SendReceive throws or the token is cancelled, the exception propagates and
            // Cancelled is not raised.
            await comIf.SendReceive(Products.FD1600Commands.LearnSetMode(Products.FD1600Commands.LearnModes.Cancel), token);
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        public Task AwaitReadyToStart(CancellationToken token)
        {
            // This device needs no warm-up, so the task completes immediately.
            return Task.FromResult(true);
        }
    }
}
