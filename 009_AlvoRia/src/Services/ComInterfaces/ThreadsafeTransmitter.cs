using System;
using System.Collections.Generic;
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
    public abstract class ThreadsafeTransmitter: IDisposable
    {
        /// <summary>
        /// With a count of 1, at most one Read, Send or SendReceive runs at a time, and the others
        /// queue in WaitAsync.
        /// </summary>
        private System.Threading.SemaphoreSlim sendSemaphore;

        /// <summary>
        /// pendingCommandByte holds the first byte of the pending request, and pendingResponse completes when a received
        /// message starts with that byte. Both belong to the single request held under the
        /// semaphore.
        /// </summary>
        protected TaskCompletionSource<SlProtocolMessage> pendingResponse;
        /// <summary>
        /// Partial frame carried across ProcessRxData calls. oldRxTime is when the last chunk
        /// arrived.
        /// </summary>
        protected SlProtocolMessage rxBuildMessage;
        protected DateTime oldRxTime;
        protected byte? pendingCommandByte;

        public event EventHandler<SlProtocolMessage> MessageReceived;

        /// <summary>
        /// Milliseconds, used when a command has no TimeoutOverride.
        /// </summary>
        public int GlobalTimeouts { get; set; }

        protected ILogger Logger;
        private CancellationTokenSource serviceCancellationTokenSource;
        private CancellationToken serviceCancellationToken;

        public ThreadsafeTransmitter(ILogger logger)
        {
            Logger = logger;
            // Setup the service cancellation token, used to cancel all sending activity internally (when not using
            //   one of the public function which provides it's own Cancellation Token)
            serviceCancellationTokenSource = new CancellationTokenSource();
            serviceCancellationToken = serviceCancellationTokenSource.Token;

            oldRxTime = DateTime.Now;

            sendSemaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// A cancelled token source cannot be reset. After Stop, every later call is cancelled
        /// while waiting for the semaphore.
        /// </summary>
        public virtual void Stop()
        {
            serviceCancellationTokenSource.Cancel();
        }

        #region IDisposable Support

        private bool disposedValue = false;
        private bool isDisposed;

        /// <summary>
        /// Runs its body at most once. Cancelling the service token also ends any send or wait
        /// already running.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (isDisposed) return;
                    isDisposed = true;
                    sendSemaphore.Dispose();

                    // Cancel the service internal cancellation token, triggers cancellation in all concurrely running tasks
                    serviceCancellationTokenSource.Cancel();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        public Task<byte[]> Read(int blockSize, CancellationToken cancellationToken)
        {
            return AsyncMutexMethod(async (size, linkedToken) => {
                // inner lambda can be "starting point" to async
                return await this.InternalRead(size, linkedToken).ConfigureAwait(false);
            },
                blockSize, cancellationToken);
        }

        public Task Send(SerialDataCommand command1, CancellationToken cancellationToken)
        {
            return AsyncMutexMethod(
                // Executes async/await lambda
                async (command2, linkedToken) => {
                // inner lambda can be "starting point" to async
                await this.InternalSend(command2, linkedToken).ConfigureAwait(false); },
                command1, cancellationToken);
        }

        public Task SendReceive(SerialDataCommand command1, CancellationToken cancellationToken)
        {
            return AsyncMutexMethod(
                // Executes async/await lambda
                async (command2, linkedToken) => {
                // inner lambda can be "starting point" to async
                await this.InternalSendReceive(command2, linkedToken).ConfigureAwait(false); },
                command1, cancellationToken);
        }

        /// <summary>
        /// The semaphore wait uses the linked token, so a caller cancelling while queued gives up
        /// without taking the lock. WaitAsync sits outside the try, so Release only runs after the
        /// lock was acquired.
        /// </summary>
        private async Task AsyncMutexMethod(Func<SerialDataCommand, CancellationToken, Task> func, SerialDataCommand command,
            CancellationToken cancellationToken)
        {
            // Use the serviceCancellationToken to make sure internal task is cancelled when service is cancelled
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, serviceCancellationToken))
            {
                var linkedToken = cts.Token;
                await this.sendSemaphore.WaitAsync(linkedToken).ConfigureAwait(false);
                try
                {
                    // Sending and waiting for the reply both happen under the lock, so a second
                    // request cannot overwrite pendingCommandByte and pendingResponse while a reply is pending.
                    await func(command, linkedToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    this.sendSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Same locking as the command overload, for reads that return a block of bytes.
        /// </summary>
        private async Task<byte[]> AsyncMutexMethod(Func<int, CancellationToken, Task<byte[]>> func, int blockSize,
            CancellationToken cancellationToken)
        {
            // Use the serviceCancellationToken to make sure internal task is cancelled when service is cancelled
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, serviceCancellationToken))
            {
                var linkedToken = cts.Token;
                await this.sendSemaphore.WaitAsync(linkedToken).ConfigureAwait(false);
                try
                {
                    return await func(blockSize, linkedToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    this.sendSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// pendingCommandByte and pendingResponse are set before sending, so a reply that comes back immediately is matched.
        /// pendingCommandByte is the first byte of the request frame.
        /// </summary>
        protected virtual async Task InternalSendReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            command.ResetResponse();
            pendingCommandByte = command.RequestMessage.Data[0];
            Logger.LogDebug("Creating new taskcompletionsource");
            pendingResponse = new TaskCompletionSource<SlProtocolMessage>();

            // Step 1: send
            await this.InternalSend(command, cancellationToken).ConfigureAwait(false);

            // Step 2: Wait for the reception to complete
            await this.AwaitReceive(command, cancellationToken).ConfigureAwait(false);
        }

        protected virtual async Task AwaitReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            var timeoutMS = command.TimeoutOverride ?? GlobalTimeouts;
            using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeoutMS)))
            using (var ctsLinked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token))
            {
                var ct = ctsLinked.Token;
                Logger.LogDebug("Creating new cancellation token registration");
                // Runs on timeout or caller cancellation. Clearing pendingCommandByte sends late replies to
                // MessageReceived. Only an unfinished task is cancelled, because completing it
                // twice would throw.
                using (var ctr = ct.Register(() =>
                {
                    Logger.LogDebug($"Ctr delegate triggered {pendingResponse.Task.Status}, cancelling");
                    // The received (or cancelled) message is the one that we were waiting for
                    pendingCommandByte = null;
                    // Releasing the TaskCompletionSource
                    switch (pendingResponse.Task.Status)
                    {
                        case TaskStatus.Created:
                            pendingResponse.TrySetCanceled();
                            break;
                        case TaskStatus.Faulted:
                            break;
                        case TaskStatus.RanToCompletion:
                            break;
                        case TaskStatus.Running:
                            pendingResponse.TrySetCanceled();
                            break;
                        case TaskStatus.WaitingForActivation:
                            pendingResponse.TrySetCanceled();
                            break;
                        case TaskStatus.WaitingForChildrenToComplete:
                            pendingResponse.TrySetCanceled();
                            break;
                        case TaskStatus.WaitingToRun:
                            pendingResponse.TrySetCanceled();
                            break;
                        default:
                            break;
                    }

                }))
                {
                    // Throws TaskCanceledException on timeout or cancellation, and then
                    // ParseResponse is not called.
                    SlProtocolMessage receivedMessage = await pendingResponse.Task.ConfigureAwait(false);
                    Logger.LogDebug("Awaited TaskCompletionSource");
                    SendReceiveResult result = new SendReceiveResult();
                    result.ReceivedMessage = receivedMessage;
                    command.ParseResponse(result);
                }
            }
        }

        /// <summary>
        /// Processes the rx data. If a valid response is received, the TaskCompletionSource pendingResponse is used to send the response to the awaiter
        /// </summary>
        /// <param name="data">The rx'd data.</param>
        protected virtual void ProcessRxData(IEnumerable<byte> data)
        {
            Logger.LogDebug("RX: " + BitConverter.ToString(data.ToArray()));
            Logger.LogDebug("RXX: " + String.Join<byte>(", ", data.ToArray()));
            // If 400 ms or more have passed since the previous chunk, the partial frame is
            // dropped. For example, a chunk at 0 ms followed by one at 500 ms starts a new
            // message.
            rxBuildMessage = GetMessageDependingOnTimeout(oldRxTime, rxBuildMessage);

            foreach (byte b in data)
            {
                // Initialize a new protocol message if there's no message yet (no valid start byte received)
                rxBuildMessage = rxBuildMessage ?? new SlProtocolMessage();

                // Add the byte to the currently building message
                rxBuildMessage.Add(b);

				// If the message is valid (according to Protocol checker), handle it
				if (rxBuildMessage.MessageState == SlProtocolMessage.State.Valid)
				{
				    // The builder is cleared before the handler runs, so the remaining bytes of
				    // the chunk start a new frame.
				    SlProtocolMessage receivedMessage = new SlProtocolMessage(rxBuildMessage);
					rxBuildMessage = null;

					OnMessageReceived(receivedMessage);
				}
            }

			// Recorded after the chunk is processed, for the 400 ms gap check on the next chunk.
			oldRxTime = DateTime.Now;
		}

		private void OnMessageReceived(SlProtocolMessage message)
		{
			Logger.LogDebug($"Received {message.Data[0]}, expected {pendingCommandByte}");
			// pendingCommandByte is cleared before SetResult, so a second reply with the same first byte goes to
			// MessageReceived. Otherwise it would be matched against pendingResponse a second time.
			var expected = pendingCommandByte;
			if (expected != null && message.Data[0] == expected.Value)
			{
				Logger.LogDebug("Setting taskCompletionSource result");
				// indicate that the received message was the requested one
				pendingCommandByte = null;
				pendingResponse.TrySetResult(message);
			}
			else
			{
				MessageReceived?.Invoke(this, message);
			}
		}

		/// <summary>
		/// Gets a new message disregarding the previous message in cases where the timeout has elapsed
		/// </summary>
		/// <returns>The new message</returns>
		private static SlProtocolMessage GetMessageDependingOnTimeout(DateTime lastReceivedTime, SlProtocolMessage oldMessage)
        {
            // A gap of 400 ms or more between chunks ends the frame being built.
            return ((DateTime.Now - lastReceivedTime).TotalMilliseconds < 400) ? oldMessage : new SlProtocolMessage();
        }

        /// <summary>
        /// Called only while the send semaphore is held.
        /// </summary>
        protected abstract Task InternalSend(SerialDataCommand command, CancellationToken cancellationToken);

        protected abstract Task<byte[]> InternalRead(int blockSize, CancellationToken cancellationToken);
    }
}
