/*
 * Talks to a USB device through an adapter, sending commands and matching replies to them.
 * Initialize attaches handlers to the adapter's events, and incoming bytes flow from the adapter's
 * data event through ProcessRxData to OnMessageReceived. A send-receive stores the command as
 * pending together with a fresh TaskCompletionSource, writes, asks the adapter to read, and then
 * waits with a timeout. The wait ends when a reply whose first byte matches the command's first
 * byte completes that source. A semaphore lets only one adapter write or read run at a time, and
 * replies that match nothing are raised as MessageReceived.
 */
using Microsoft.Extensions.Logging;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.USB
{
    public class USBCom : ThreadsafeTransmitter, IUSBCom
    {
        public event EventHandler<USBFWUArgs> USBDeviceEvent;
        public event EventHandler OnUSBUnplugged;
        public event EventHandler<USBProtocolMessage> MessageReceived;

        public bool IsPhony => false;
        public int ProductId { get; private set; }

        public bool IsInBootloader => adapter.IsInBootloader;
        public bool IsUSBFirmwareUpdateAvailable => adapter.IsUSBFirmwareUpdateAvailable;
        public bool HideDisconnectView { get; set; }

        private readonly IUSBAdapter adapter;

        /// <summary>
        /// Initial count 1, so it acts as a lock around each adapter Write and Read call.
        /// </summary>
        private SemaphoreSlim semaphoreSlim;

        /// <summary>
        /// Replaced before every write and read; Disconnect cancels whichever instance is current,
        /// which aborts a pending semaphore wait.
        /// </summary>
        private CancellationTokenSource usbCancellationTokenSource;
        private CancellationToken usbCancellationToken;

        /// <summary>
        /// The command waiting for a reply; while it is null, every incoming message goes to
        /// MessageReceived.
        /// </summary>
        protected SerialDataCommand sendReceiveCommand = null;
        protected TaskCompletionSource<USBProtocolMessage> taskCompletionSource;

        public USBCom(ILogger logger, IUSBAdapter adapter)
            : base(logger)
        {
            usbCancellationTokenSource = new CancellationTokenSource();
            usbCancellationToken = usbCancellationTokenSource.Token;

            this.adapter = adapter;
            semaphoreSlim = new SemaphoreSlim(1);

            // Default reply timeout in milliseconds, used by AwaitReceive when a command has no
            // TimeoutOverride.
            GlobalTimeouts = 500;
        }

        private void Adapter_OnUSBUnplugged(object sender, EventArgs e)
        {
            OnUSBUnplugged?.Invoke(this, e);
        }

        private void Adapter_USBDeviceEvent(object sender, USBFWUArgs e)
        {
            // Stored before forwarding, so USBDeviceEvent handlers already read the new ProductId.
            ProductId = e.ProductId;

            USBDeviceEvent?.Invoke(this, e);
        }

        private void Adapter_USBDataEvent(object sender, USBProtocolMessage message)
        {
            ProcessRxData(message.Data);
        }

        public void Initialize()
        {
            // Handlers are attached before adapter.Initialize, so events the adapter raises while
            // initializing are not missed.
            adapter.USBDataEvent += Adapter_USBDataEvent;
            adapter.USBDeviceEvent += Adapter_USBDeviceEvent;
            adapter.OnUSBUnplugged += Adapter_OnUSBUnplugged;

            adapter.Initialize();
        }

        public async Task Disconnect()
        {
            //Cancel Usb adapter (e.g. native swift or android code)
            usbCancellationTokenSource.Cancel();

            // Detaching the handlers means a later Initialize does not attach a second copy of
            // each one.
            adapter.USBDeviceEvent -= Adapter_USBDeviceEvent; ;
            adapter.USBDataEvent -= Adapter_USBDataEvent;
            adapter.OnUSBUnplugged -= Adapter_OnUSBUnplugged;

            //Disconnect valvimex comif
            adapter.Disconnect();
        }

        // Write with built in semaphore for thread protection.
        protected override async Task InternalSend(SerialDataCommand command, CancellationToken cancellationToken)
        {
            byte[] data = command.USBMessage.Data;
            Logger.LogDebug($"TX: {BitConverter.ToString(data.ToArray())}");

            usbCancellationTokenSource.Dispose();
            usbCancellationTokenSource = new CancellationTokenSource();
            usbCancellationToken = usbCancellationTokenSource.Token;

            // Either the caller's token or a Disconnect can cancel the wait for the semaphore.
            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, usbCancellationToken))
            {
                var token = cts.Token;

                await semaphoreSlim.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    // A false result from the adapter is turned into an IOException for the
                    // caller.
                    if (!adapter.Write(command))
                    {
                        cts.Cancel();
                        cts.Dispose();
                        throw new System.IO.IOException("USB write failed.");
                    }
                }
                catch (Exception caughtE)
                {
                    throw caughtE;
                }
                finally
                {
                    try
                    {
                        semaphoreSlim.Release();
                    }
                    catch
                    {
                        // If adapter class call throws exception semaphore needs to be released as well
                        throw;
                    }
                }
            }

            Logger.LogDebug("All packages has been sent");
        }

        protected override Task<byte[]> InternalRead(int blockSize, CancellationToken cancellationToken)
        {
            return null;
        }

        /// <summary>
        /// Asks the adapter to read under the same lock as writes; the reply itself arrives later
        /// through the adapter's data event, not from this call.
        /// </summary>
        private async Task InternalReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            usbCancellationTokenSource.Dispose();
            usbCancellationTokenSource = new CancellationTokenSource();
            usbCancellationToken = usbCancellationTokenSource.Token;

            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, usbCancellationToken))
            {
                var token = cts.Token;

                await semaphoreSlim.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    if (adapter.Read(command) == null)
                    {
                        cts.Cancel();
                        cts.Dispose();
                    }
                }
                catch (Exception caughtE)
                {
                    throw caughtE;
                }
                finally
                {
                    try
                    {
                        semaphoreSlim.Release();
                    }
                    catch
                    {
                        // If adapter class call throws exception semaphore needs to be released as well
                        throw;
                    }
                }
            }
        }

        protected override async Task InternalSendReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            // The pending command and the completion source are set before writing, so a reply
            // that arrives during the write already finds them.
            command.ResetResponse();
            sendReceiveCommand = command;

            Logger.LogDebug($"Creating new taskcompletionsource");
            taskCompletionSource = new TaskCompletionSource<USBProtocolMessage>();

            await InternalSend(command, cancellationToken).ConfigureAwait(false);

            // Just asks response, doesn't return the response.
            // Response is received via OnMessageReceived
            await InternalReceive(command, cancellationToken).ConfigureAwait(false);

            await AwaitReceive(command, cancellationToken).ConfigureAwait(false);
        }

        protected override async Task AwaitReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            int timeout;
            // Example: a null TimeoutOverride gives the 500 ms default, and an override of 2000
            // waits two seconds.
            if (command.TimeoutOverride == null)
            {
                timeout = GlobalTimeouts;
            }
            else
            {
                timeout = (int)command.TimeoutOverride;
            }

            using (CancellationTokenSource cts = new CancellationTokenSource(delay: TimeSpan.FromMilliseconds(timeout)))
            using (CancellationTokenSource ctsLinked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token))
            {
                var token = ctsLinked.Token;

                Logger.LogDebug($"Creating new cancellation token registration");
                // When the timeout expires or the caller cancels, the pending command is cleared
                // so a late reply goes to MessageReceived, and a still-incomplete completion
                // source is cancelled.
                using (CancellationTokenRegistration ctr = token.Register(() =>
                {
                    Logger.LogDebug($"Ctr delegate triggered {taskCompletionSource.Task.Status}, cancelling");

                    //Stop waiting
                    sendReceiveCommand = null;
                    
                    // Only unfinished states are cancelled, because the reply may have completed
                    // the source just before this callback ran, and SetCanceled would throw on a
                    // finished task.
                    switch (taskCompletionSource.Task.Status)
                    {
                        case TaskStatus.Created:
                        case TaskStatus.Running:
                        case TaskStatus.WaitingForActivation:
                        case TaskStatus.WaitingForChildrenToComplete:
                        case TaskStatus.WaitingToRun:
                            //TaskCompletionSource is cancelled if it is manually stopped by the user.
                            taskCompletionSource.SetCanceled();
                            break;
                        default:
                            break;
                    }

                },
                useSynchronizationContext: false))
                {
                    //Wait for task completion
                    var result = await taskCompletionSource.Task.ConfigureAwait(false);

                    Logger.LogDebug($"Awaited TaskCompletionSource");

                    SendReceiveResult sendReceiveResult = new SendReceiveResult()
                    {
                        ReceivedUSBProtocolMessage = result
                    };

                    //Match result data to SerialDataCommand so caller method knows the response
                    command.ParseResponse(sendReceiveResult);
                }
            }
        }

        protected override void ProcessRxData(IEnumerable<byte> data)
        {
            var dataArray = data.ToArray();
            Logger.LogDebug($"RX: {BitConverter.ToString(dataArray)}");
            Logger.LogDebug($"RXX: {string.Join(", ", dataArray)}");

            // The first byte is passed separately from the rest: bytes 05 01 02 give first byte 05
            // and data {01, 02}. An empty buffer raises nothing.
            if (dataArray.Length > 1)
            {
                OnMessageReceived(new USBProtocolMessage(dataArray[0], dataArray.Skip(1).ToArray()));
            }
            else if (dataArray.Length == 1)
            {
                OnMessageReceived(new USBProtocolMessage(dataArray[0]));
            }
        }

        private void OnMessageReceived(USBProtocolMessage message)
        {
            Logger.LogDebug($"Received {message.Data[0]}, expected {sendReceiveCommand}");

            // Check if command/result matches to send/receive command
            if (sendReceiveCommand != null && message.Data[0] == sendReceiveCommand.USBMessage.Data[0])
            {
                //First verify that it is a response, not a loopback (since we are using send-receive-methodology)
                Logger.LogDebug($"Setting taskCompletionSource result");
                // Cleared before SetResult, so a second reply with the same first byte goes to
                // MessageReceived instead of completing the source twice.
                sendReceiveCommand = null;
                taskCompletionSource.SetResult(message);
            }
            else
            {
                //Notify anyone who want's to know
                MessageReceived?.Invoke(this, message);
            }
        }

        /// <summary>
        /// Integer division that rounds up: 10 bytes in packets of 4 gives (9 / 4) + 1 = 3. Zero
        /// bytes gives (-1 / 4) + 1 = 1, because integer division truncates toward zero. A packet
        /// size of 0 throws DivideByZeroException.
        /// </summary>
        private static int GetNumberOfPackages(int messageSize, int packetSize)
        {
            return ((messageSize - 1) / packetSize) + 1;
        }

        /// <summary>
        /// Lazily yields consecutive slices of packageSize bytes, the last one possibly shorter: 10
        /// bytes with size 4 yield slices of 4, 4 and 2 bytes, and an empty message yields one
        /// empty array. The message is enumerated again for each slice.
        /// </summary>
        public static IEnumerable<byte[]> MakePackagesOfMessage(IEnumerable<byte> message, int packageSize)
        {
            int messageSize = message.Count();
            int numberOfPackages = GetNumberOfPackages(messageSize, packageSize);

            for (int i = 0; i < numberOfPackages; i++)
            {
                yield return message.Skip(packageSize * i).Take(packageSize).ToArray();
            }
        }
    }
}
