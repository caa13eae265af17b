// Stand-in for Plugin.BLE's Android adapter, device, service and characteristic, working against the
// device stand-in (AlvoRia.DeviceSimulator) instead of a radio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.DeviceSimulator;
using AdvertisementRecord = Plugin.BLE.Abstractions.AdvertisementRecord;
using BleService = AlvoRia.DeviceSimulator.BleService;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Simulated
{
    public class SimulatedAdapter : IAdapter
    {
        /// <summary>Pause between two devices' advertisements during a scan.</summary>
        public static TimeSpan AdvertisementInterval { get; set; } = TimeSpan.FromMilliseconds(150);

        /// <summary>How long a connect takes.</summary>
        public static TimeSpan ConnectDelay { get; set; } = TimeSpan.FromMilliseconds(300);

        private readonly SimulatedBluetoothLE bluetoothLE;
        private readonly Dictionary<SimulatedDevice, SimulatedLeDevice> known = new Dictionary<SimulatedDevice, SimulatedLeDevice>();
        private CancellationTokenSource scanStop;

        public SimulatedAdapter(SimulatedBluetoothLE bluetoothLE)
        {
            this.bluetoothLE = bluetoothLE;
        }

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }
        public int ScanTimeout { get; set; } = 10000;
        /// <summary>
        /// ScanMode has no effect on the scans here, while on Android Plugin.BLE passes it to the
        /// system scanner.
        /// </summary>
        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        /// <summary>The devices the scans offer; the device stand-in's BLE devices unless a host or test sets others.</summary>
        public Func<IEnumerable<SimulatedDevice>> Source { get; set; } = () => AlvoRia.DeviceSimulator.DeviceSimulator.BleDevices;

        /// <summary>
        /// allowDuplicatesKey is ignored: each device that Source yields is advertised once per
        /// scan, whereas Plugin.BLE with duplicates allowed reports repeated advertisements of the
        /// same device.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (IsScanning)
            {
                return;
            }

            using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            scanStop = stop;
            IsScanning = true;
            try
            {
                var timeout = Task.Delay(ScanTimeout, stop.Token);
                if (bluetoothLE.State == BluetoothState.On)
                {
                    foreach (var simulated in Source().Where(d => !d.IsUsb && !d.IsConnected))
                    {
                        await Task.Delay(AdvertisementInterval, stop.Token);
                        var device = Wrap(simulated);
                        device.Advertise();
                        if ((serviceUuids == null || serviceUuids.Length == 0 || serviceUuids.Contains(simulated.BleService.Service))
                            && (deviceFilter == null || deviceFilter(device)))
                        {
                            DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = device });
                        }
                    }
                }

                await timeout;
                IsScanning = false;
                ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                // Stopped or cancelled: the scan simply ends, as on the phone.
            }
            finally
            {
                IsScanning = false;
                scanStop = null;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            try
            {
                scanStop?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            IsScanning = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// connectParameters is ignored, so AutoConnect never makes the connect wait for the device
        /// to appear, as it does on Android; the connect is always a ConnectDelay wait.
        /// </summary>
        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (!(device is SimulatedLeDevice leDevice))
            {
                throw new DeviceConnectionException(device?.Id ?? Guid.Empty, device?.Name, "Unknown device");
            }

            if (bluetoothLE.State != BluetoothState.On)
            {
                throw new DeviceConnectionException(device.Id, device.Name, "Bluetooth is " + bluetoothLE.State);
            }

            if (leDevice.State == DeviceState.Connected)
            {
                return;
            }

            leDevice.State = DeviceState.Connecting;
            try
            {
                await Task.Delay(ConnectDelay, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                leDevice.State = DeviceState.Disconnected;
                throw;
            }

            leDevice.Simulated.Connect();
            leDevice.State = DeviceState.Connected;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is SimulatedLeDevice leDevice)
            {
                leDevice.Drop();
            }

            return Task.CompletedTask;
        }

        /// <summary>The link dropped on the device's side (e.g. it restarted into or out of its bootloader).</summary>
        internal void OnConnectionLost(SimulatedLeDevice device, string message)
        {
            device.Drop();
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = message });
        }

        private SimulatedLeDevice Wrap(SimulatedDevice simulated)
        {
            lock (known)
            {
                if (!known.TryGetValue(simulated, out var device))
                {
                    device = new SimulatedLeDevice(this, simulated);
                    known[simulated] = device;
                }

                return device;
            }
        }
    }

    public class SimulatedLeDevice : IDevice
    {
        private readonly SimulatedAdapter adapter;
        private readonly SimulatedService service;
        // Notifications reach the app one after another, in the order the device sent them.
        private readonly object deliveryGate = new object();
        private Task delivery = Task.CompletedTask;
        private bool sending;
        private bool restarted;

        internal SimulatedLeDevice(SimulatedAdapter adapter, SimulatedDevice simulated)
        {
            this.adapter = adapter;
            Simulated = simulated;
            service = new SimulatedService(this, simulated.BleService);
            simulated.Restarted += (sender, e) =>
            {
                if (State == DeviceState.Connected)
                {
                    // During a write the answers go out first; the link drops after them.
                    if (sending)
                    {
                        restarted = true;
                    }
                    else
                    {
                        Enqueue(() => adapter.OnConnectionLost(this, "The device restarted"));
                    }
                }
            };
            Advertise();
        }

        public SimulatedDevice Simulated { get; }
        public Guid Id => Simulated.Id;
        public string Name => Simulated.Name;
        public int Rssi => Simulated.Rssi;
        public DeviceState State { get; internal set; }
        public IList<AdvertisementRecord> AdvertisementRecords { get; private set; }
        public ConnectionInterval ConnectionInterval { get; private set; } = ConnectionInterval.Normal;

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (State != DeviceState.Connected)
            {
                throw new InvalidOperationException($"{Name} is not connected");
            }

            return Task.FromResult<IService>(id == service.Id ? service : null);
        }

        public bool UpdateConnectionInterval(ConnectionInterval interval)
        {
            if (State != DeviceState.Connected)
            {
                return false;
            }

            ConnectionInterval = interval;
            return true;
        }

        /// <summary>
        /// Does nothing, while Plugin.BLE's device disconnects itself when disposed.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => Name;

        internal void Advertise()
        {
            AdvertisementRecords = Simulated.AdvertisementRecords
                .Select(r => new AdvertisementRecord((AdvertisementRecordType)r.Type, r.Data))
                .ToList();
        }

        internal void Drop()
        {
            Simulated.Disconnect();
            service.Rx.Notifying = false;
            State = DeviceState.Disconnected;
        }

        /// <summary>Passes one write to the device and queues its answers as Rx notifications.</summary>
        internal void Send(byte[] data)
        {
            lock (service)
            {
                sending = true;
                restarted = false;
                try
                {
                    foreach (var answer in Simulated.Receive(data))
                    {
                        Enqueue(() => service.Rx.Notify(answer));
                    }
                }
                finally
                {
                    sending = false;
                }

                if (restarted)
                {
                    Enqueue(() => adapter.OnConnectionLost(this, "The device restarted"));
                }
            }
        }

        private void Enqueue(Action action)
        {
            lock (deliveryGate)
            {
                delivery = delivery.ContinueWith(_ => action(), TaskScheduler.Default);
            }
        }
    }

    public class SimulatedService : IService
    {
        internal SimulatedService(SimulatedLeDevice device, BleService uart)
        {
            Device = device;
            Id = uart?.Service ?? Guid.Empty;
            Tx = new SimulatedCharacteristic(this, uart?.Tx ?? Guid.Empty, true);
            Rx = new SimulatedCharacteristic(this, uart?.Rx ?? Guid.Empty, false);
        }

        public Guid Id { get; }
        public SimulatedLeDevice Device { get; }
        internal SimulatedCharacteristic Tx { get; }
        internal SimulatedCharacteristic Rx { get; }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(id == Tx.Id ? Tx : id == Rx.Id ? Rx : null);
        }
    }

    public class SimulatedCharacteristic : ICharacteristic
    {
        private readonly bool toDevice;
        private byte[] value = new byte[0];

        internal SimulatedCharacteristic(SimulatedService service, Guid id, bool toDevice)
        {
            Service = service;
            Id = id;
            this.toDevice = toDevice;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Guid Id { get; }
        public SimulatedService Service { get; }
        public byte[] Value => value;
        public CharacteristicWriteType WriteType { get; set; } = CharacteristicWriteType.Default;
        public bool Notifying { get; internal set; }

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            // Returns the last value written to this characteristic or notified on it, with no
            // request to the device, where Plugin.BLE reads a fresh value over the link.
            cancellationToken.ThrowIfCancellationRequested();
            if (Service.Device.State != DeviceState.Connected)
            {
                throw new CharacteristicReadException($"{Service.Device.Name} is not connected");
            }

            return Task.FromResult(value);
        }

        /// <summary>
        /// A write to the Tx characteristic reaches the device; a write to the Rx characteristic (the
        /// app's acknowledgement of a notification) is taken and needs no answer. False when the link is down.
        /// </summary>
        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (Service.Device.State != DeviceState.Connected)
            {
                return Task.FromResult(false);
            }

            // WriteType has no effect here, unlike Plugin.BLE, which picks a write with or without
            // response from it. The device handles the data and queues its answers before the call
            // returns.
            if (toDevice)
            {
                value = data;
                Service.Device.Send(data);
            }

            return Task.FromResult(true);
        }

        public Task EnableUpdatesAsync()
        {
            return StartUpdatesAsync();
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (Service.Device.State != DeviceState.Connected)
            {
                throw new InvalidOperationException($"{Service.Device.Name} is not connected");
            }

            Notifying = true;
            return Task.CompletedTask;
        }

        internal void Notify(byte[] data)
        {
            value = data;
            if (Notifying && Service.Device.State == DeviceState.Connected)
            {
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
