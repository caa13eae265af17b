/*
 * Carries protocol messages to and from a Bluetooth LE device through two GATT characteristics.
 * Initialize reads the MTU size, notify mode and characteristics from the product's device info,
 * and subscribes to rx value updates and to connection loss. It must run before sending, because a
 * zero MTU size would make package counting divide by zero. InternalSend splits each request into
 * MTU-sized writes, and the rx handler passes incoming bytes to the inherited ProcessRxData.
 * Losing the connection, or calling Disconnect, stops the transmitter and removes the device
 * bonding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.ViewModels;

namespace AlvoRia.ComInterfaces.Ble
{
    public class BleCom : ThreadsafeTransmitter, IBleCom
    {
        public bool IsPhony
        {
            get { return false; }
        }

        public bool HideDisconnectView { get; set; }

        private ICharacteristic rxCharacteristic;
        private ICharacteristic txCharacteristic;
        private int mtuSize;
        private bool manualRxNotify;
        private IDevice leDevice;
        private IAdapter adapter;
        /// <summary>
        /// One-slot semaphore shared by InternalSend and the rx handler, so a write-back on the rx
        /// characteristic never overlaps a package write on the tx characteristic.
        /// </summary>
        private SemaphoreSlim semaphoreSlim;
        private IProduct product;
        private IApp app;
        private IMessengerHub messengerHub;

        public BleCom(ILogger logger, IAdapter adapter, IMessengerHub messengerHub, IProduct product, IApp app) : base(logger)
        {
            this.adapter = adapter;
            this.messengerHub = messengerHub;
            this.product = product;
            semaphoreSlim = new SemaphoreSlim(1);
            leDevice = product.DeviceInfo.LeDevice;
            this.app = app;
        }

        public void Initialize()
        {
            mtuSize = product.DeviceInfo.BleService.MTUSize;
            manualRxNotify = product.DeviceInfo.BleService.ManualRxNotify;
            txCharacteristic = product.DeviceInfo.TxCharacteristic;
            rxCharacteristic = product.DeviceInfo.RxCharacteristic;
            rxCharacteristic.ValueUpdated += RxCharacteristic_ValueUpdated;
            adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            GlobalTimeouts = 500;
            txCharacteristic.WriteType = CharacteristicWriteType.WithoutResponse;
        }

        /// <summary>
        /// Both messages are published without being awaited; the transmitter is then stopped and
        /// the bonding removed. HideDisconnectView skips only the disconnected view, and the
        /// BleDisconnectedMessage is still sent.
        /// </summary>
        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            if (!HideDisconnectView)
            {
                messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(DisconnectedViewModel)));
            }
            messengerHub.PublishAsync(this, new BleDisconnectedMessage());
            Stop();
            app.RemoveBonding(product.DeviceInfo);
        }

        public async Task Disconnect()
        {
            // When the device is not connected, this returns without stopping the transmitter or
            // removing the bonding.
            if (leDevice.State != Plugin.BLE.Abstractions.DeviceState.Connected) return;
            
            Stop();
            await adapter.DisconnectDeviceAsync(leDevice).ConfigureAwait(false);
            app.RemoveBonding(product.DeviceInfo);
        }

        protected override async Task InternalSend(SerialDataCommand command, CancellationToken cancellationToken)
        {
            var message = command.RequestMessage.Data;
            // Example: a 45-byte message with an MTU size of 20 gives (45 - 1) / 20 + 1 = 3
            // packages of 20, 20 and 5 bytes, written in that order.
            var packages = MakePackagesOfMessage(message, mtuSize);
            foreach (var package in packages)
            {
                Logger.LogDebug("TX: " + BitConverter.ToString(package));
                // The semaphore is taken per package rather than per message, so an rx write-back
                // can slip in between two packages of one message.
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

        /// <summary>
        /// In manual notify mode the bytes are copied before the awaited write-back, so a later
        /// change of the characteristic value cannot alter what is processed. A failed write-back
        /// is only logged, and the data is still processed.
        /// </summary>
        private async void RxCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            var buf = new byte[e.Characteristic.Value.Length];
            if (manualRxNotify)
            {
                Array.Copy(e.Characteristic.Value, buf, buf.Length);
                await semaphoreSlim.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Answers each received notification with a one-byte zero write on the rx
                    // characteristic.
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
                buf = e.Characteristic.Value;
            }
            ProcessRxData(buf);

        }

        /// <summary>
        /// Ceiling division: 40 bytes in 20-byte packets gives 39 / 20 + 1 = 2. Since integer
        /// division truncates toward zero, an empty message gives 1, so one empty package is
        /// written.
        /// </summary>
        private static int GetNumberOfPackages(int messageSize, int packetSize) => (messageSize - 1) / packetSize + 1;

        private static IEnumerable<byte[]> MakePackagesOfMessage(IEnumerable<byte> message, int packageSize)
        {
            var numberOfPackages = GetNumberOfPackages(message.Count(), packageSize);
            for (var i = 0; i < numberOfPackages; i++)
            {
                yield return message.Skip(packageSize * i).Take(packageSize).ToArray();
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;
        private bool isDisposed = false;

        /// <summary>
        /// Calls the base first, then detaches both event handlers; the null check covers an
        /// instance disposed before Initialize ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (disposing)
                {
                    if (isDisposed) return;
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

        #endregion

        protected override Task<byte[]> InternalRead(int blockSize, CancellationToken cancellationToken)
        {
            return null;
        }
    }
}
