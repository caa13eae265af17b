/*
 * Specializes the shared transmitter for the bootloader protocol, where each received chunk must
 * be one complete frame whose first two bytes give its total length, big-endian. A
 * request/response runs under the base semaphore. InternalSendReceive stores the command and a
 * fresh completion source, sends, then AwaitReceive waits on that source. ProcessRxData validates
 * incoming frames, and OnMessageReceived either completes the source or raises MessageReceived.
 * sendReceiveCommand and taskCompletionSource are the state shared between the receive path and
 * the waiting request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Services.ComInterfaces
{
    /// <summary>
    /// A thread safe sender of UDS messages. Timing critical messages are sent in a very controlled manner.
    /// </summary>
    public abstract class BootloaderThreadsafeTransmitter : ThreadsafeTransmitter
    {
        /// <summary>
        /// Non-null only while a reply is awaited; it is cleared on a match or on
        /// timeout/cancellation.
        /// </summary>
        protected SerialDataCommand sendReceiveCommand;
        protected TaskCompletionSource<BootloaderProtocolMessage> taskCompletionSource;

        public event EventHandler<BootloaderProtocolMessage> MessageReceived;

        public BootloaderThreadsafeTransmitter(ILogger logger) : base(logger)
        {
        }

        protected override async Task InternalSendReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            // Both fields are set before sending, so a reply that arrives during InternalSend is
            // already matched.
            command.ResetResponse();
            sendReceiveCommand = command;
            Logger.LogDebug("Creating new taskcompletionsource");
            taskCompletionSource = new TaskCompletionSource<BootloaderProtocolMessage>();

            // Step 1: send
            await this.InternalSend(command, cancellationToken).ConfigureAwait(false);

            // Step 2: Wait for the reception to complete
            await this.AwaitReceive(command, cancellationToken).ConfigureAwait(false);
        }

        protected override async Task AwaitReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            // TimeoutOverride wins when set, otherwise GlobalTimeouts in milliseconds is used;
            // e.g. a null override with GlobalTimeouts 500 gives 500 ms. Either this timeout or
            // the caller's token cancels ct.
            var timeoutMS = command.TimeoutOverride ?? GlobalTimeouts;
            using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeoutMS)))
            using (var ctsLinked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token))
            {
                var ct = ctsLinked.Token;
                Logger.LogDebug("Creating new cancellation token registration");
                // On cancellation, clearing sendReceiveCommand routes late replies to
                // MessageReceived. An unfinished source is cancelled, so the await below throws
                // TaskCanceledException and ParseResponse is skipped; completed or faulted sources
                // are left as they are.
                using (var ctr = ct.Register(() =>
                {
                    Logger.LogDebug($"Ctr delegate triggered {taskCompletionSource.Task.Status}, cancelling");
                    // The received (or cancelled) message is the one that we were waiting for
                    sendReceiveCommand = null;
                    // Releasing the TaskCompletionSource
                    switch (taskCompletionSource.Task.Status)
                    {
                        case TaskStatus.Created:
                            taskCompletionSource.TrySetCanceled();
                            break;
                        case TaskStatus.Faulted:
                            break;
                        case TaskStatus.RanToCompletion:
                            break;
                        case TaskStatus.Running:
                            taskCompletionSource.TrySetCanceled();
                            break;
                        case TaskStatus.WaitingForActivation:
                            taskCompletionSource.TrySetCanceled();
                            break;
                        case TaskStatus.WaitingForChildrenToComplete:
                            taskCompletionSource.TrySetCanceled();
                            break;
                        case TaskStatus.WaitingToRun:
                            taskCompletionSource.TrySetCanceled();
                            break;
                        default:
                            break;
                    }

                }))
                {
                    BootloaderProtocolMessage receivedMessage = await taskCompletionSource.Task.ConfigureAwait(false);
                    Logger.LogDebug("Awaited TaskCompletionSource");
                    SendReceiveResult result = new SendReceiveResult();
                    result.ReceivedBootloaderMessage = receivedMessage;
                    command.ParseResponse(result);
                }
            }
        }

        protected override void ProcessRxData(System.Collections.Generic.IEnumerable<byte> data)
        {
            Logger.LogDebug("RX: " + BitConverter.ToString(data.ToArray()));
            Logger.LogDebug("RXX: " + String.Join<byte>(", ", data.ToArray()));
            var data2 = data.ToArray();
            // Chunks are not joined across calls: a chunk shorter than two bytes, or whose length
            // field differs from its actual length, is dropped. E.g. a frame composed from a
            // single command byte is 5 bytes long and starts 0x00 0x05.
            if (data2.Length >= 2)
            {
                int length = data2[0] << 8 | data2[1];
                if (length == data2.Length)
                {
                    // This constructor appends a CRC byte to the received bytes, so msg.Data is
                    // one byte longer than the frame.
                    var msg = new BootloaderProtocolMessage(data2);

                    OnMessageReceived(msg);
                }
            }

            // Updated for every chunk, valid or not.
            oldRxTime = DateTime.Now;
        }

        private void OnMessageReceived(BootloaderProtocolMessage message)
        {
            Logger.LogDebug($"Received {message.Data[0]}, expected {sendReceiveCommand}");
            // Read once into a local so the null check and the comparison see the same value even
            // if the cancellation delegate clears the field meanwhile.
            var pendingCommand = sendReceiveCommand;
            if (pendingCommand != null && message.Data[0] == pendingCommand.RequestMessage.Data[0])
            {
                Logger.LogDebug("Setting taskCompletionSource result");
                // indicate that the received message was the requested one
                sendReceiveCommand = null;
                taskCompletionSource.TrySetResult(message);
            }
            else
            {
                MessageReceived?.Invoke(this, message);
            }
        }
    }
}
