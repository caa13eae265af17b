/*
 * Sends bootloader protocol messages to a BLE device and passes its replies to the base
 * transmitter. Outgoing data is cut into 120-byte packages and written without response to the tx
 * characteristic. Incoming notifications on the rx characteristic go to ProcessRxData, after an
 * optional one-byte write-back. Initialize has to run before any send, because it fills the
 * characteristics and subscribes the handlers; UnRegisterCharacteristicsListeners or Dispose
 * removes them. A one-slot semaphore keeps package writes and rx write-backs from overlapping, and
 * losing the connection publishes messages, stops the transmitter and removes the bond.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.ComInterfaces.Ble;
using AlvoRia.Messages;
using AlvoRia.Models.BLE;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.ComInterfaces;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ViewModels;

namespace AlvoRia.Services.BLE.Bootloader
{
    public class BootloaderCom : BootloaderThreadsafeTransmitter, IBootloaderCom
    {
        
        /// <summary>
        /// rxCharacteristic receives the device's notifications and txCharacteristic takes outgoing
        /// packages; both stay null until Initialize runs.
        /// </summary>
        private ICharacteristic rxCharacteristic;
        private ICharacteristic txCharacteristic;
        private int payloadSize;
        private bool manualRxNotify;
        private IDevice leDevice;
        private IAdapter adapter;
        /// <summary>
        /// One slot, shared by the outgoing package loop and the rx write-back, so only one GATT
        /// write is in flight at a time.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim;
        private IProduct product;
        private IApp app;
        private IMessengerHub messengerHub;

        public bool IsPhony
        {
            get { return false; }
        }

        public bool HideDisconnectView { get; set; }

        /// <summary>
        /// leDevice is taken from the product here, while the characteristics are only read later,
        /// in Initialize.
        /// </summary>
        public BootloaderCom(ILogger logger, IAdapter adapter, IMessengerHub messengerHub, IProduct product, IApp app) : base(logger)
        {
            this.adapter = adapter;
            this.messengerHub = messengerHub;
            this.product = product;
            semaphoreSlim = new SemaphoreSlim(1);
            leDevice = product.DeviceInfo.LeDevice;
            this.app = app;
        }
        
        
        /// <summary>
        /// Calling this twice subscribes both handlers twice, so each notification would then be
        /// processed twice.
        /// </summary>
        public void Initialize()
        {
            payloadSize = 120;

            manualRxNotify = product.DeviceInfo.BleService.ManualRxNotify;
            txCharacteristic = product.DeviceInfo.TxCharacteristic;
            rxCharacteristic = product.DeviceInfo.RxCharacteristic;
            rxCharacteristic.ValueUpdated += RxCharacteristic_ValueUpdated;
            adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            GlobalTimeouts = 500;
            // Package writes complete without waiting for a GATT write response from the
            // peripheral.
            txCharacteristic.WriteType = CharacteristicWriteType.WithoutResponse;
        }

        public void UnRegisterCharacteristicsListeners()
        {
            rxCharacteristic.ValueUpdated -= RxCharacteristic_ValueUpdated;
            adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
        }

        /// <summary>
        /// The handler does not check which device was lost; it publishes BleDisconnectedMessage,
        /// stops the transmitter and then removes the bond.
        /// </summary>
        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            if (HideDisconnectView)
            {
                messengerHub.PublishAsync(this,
                    new PushViewModelMessage(typeof(DisconnectedViewModel), PushSettings.None));
            }

            messengerHub.PublishAsync(this, new BleDisconnectedMessage());
            Stop();
            app.RemoveBonding(product.DeviceInfo);
        }

        public async Task Disconnect()
        {
            // Does nothing unless connected, so repeated calls are harmless. Otherwise
            // transmission stops first, then the link is dropped, and the bond is removed last.
            if (leDevice.State != DeviceState.Connected)
            {
                return;
            }

            Stop();
            await adapter.DisconnectDeviceAsync(leDevice).ConfigureAwait(false);
            app.RemoveBonding(product.DeviceInfo);
        }

        protected override async Task InternalSend(SerialDataCommand command, CancellationToken cancellationToken)
        {
            var msg = command.BootloaderProtocolMessage.Data;

            // Example: a 250-byte message with payloadSize 120 goes out in order as packages of
            // 120, 120 and 10 bytes.
            foreach (var package in MakePackagesOfMessage(msg, payloadSize))
            {
                Logger.LogDebug($"TX size: {package.Length}");
                Logger.LogDebug("TX: " + BitConverter.ToString(package.ToArray()));
                // The semaphore is taken per package, so an rx write-back can fall between two
                // packages but never during one. A cancelled or failed write ends the loop, and
                // finally still releases the slot.
                await semaphoreSlim.WaitAsync().ConfigureAwait(false);
                try
                {
                    await txCharacteristic.WriteAsync(package, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            }
            Logger.LogDebug("All packages has been sent");
        }

        private async void RxCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // In manual mode the value is copied before the awaited write-back, so processing
            // works on the bytes from this notification.
            byte[] buf = new byte[e.Characteristic.Value.Length];
            if (manualRxNotify)
            {            
                Array.Copy(e.Characteristic.Value, buf, buf.Length);
                await semaphoreSlim.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Writes one zero byte back to rx; a failure is only logged, and the received
                    // data is still processed.
                    await rxCharacteristic.WriteAsync(new byte[1]).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Write back on rx characteristic failed");
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            }
            else
            {
                // Without manual notify, the characteristic's own array is passed on and the
                // buffer allocated above goes unused.
                buf = e.Characteristic.Value;
            }
            ProcessRxData(buf);
        }
        
        /// <summary>
        /// Ceiling division. With a size of 120, 250 bytes gives (249 / 120) + 1 = 3 and 240 bytes
        /// gives 2. An empty message gives (-1 / 120) + 1 = 1, so one empty package is still
        /// produced.
        /// </summary>
        private static int GetNumberOfPackages(int messageSize, int packetSize)
        {
            return ((messageSize - 1) / packetSize) + 1;
        }

        /// <summary>
        /// Lazy iterator: each package is built only when the send loop asks for it, and Skip
        /// re-reads the message from its start each time.
        /// </summary>
        private static IEnumerable<byte[]> MakePackagesOfMessage(IEnumerable<byte> message, int packageSize)
        {
            var numberOfPackages = GetNumberOfPackages(message.Count(), packageSize);
            for (var i = 0; i < numberOfPackages; ++i)
            {
                yield return message.Skip(packageSize * i).Take(packageSize).ToArray();
            }
        }

        private bool disposedValue = false;
        private bool isDisposed;

        /// <summary>
        /// Base cleanup runs first, then the handlers are detached once. rxCharacteristic is
        /// null-checked because it stays null if Initialize never ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (disposing)
                {
                    if (isDisposed)
                    {
                        return;
                    }

                    isDisposed = true;

                    adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
                    if (rxCharacteristic != null)
                    {
                        rxCharacteristic.ValueUpdated -= RxCharacteristic_ValueUpdated;
                    }
                }

                disposedValue = true;
            }
        }

        protected override Task<byte[]> InternalRead(int blockSize, CancellationToken cancellationToken)
        {
            return null;
        }
    }
}
