// Stand-in for the phone's USB port and cable: plugs the device stand-in's USB devices
// (DeviceSimulator.UsbDevices) into the Android stand-in's UsbManager when Plug says so (they start
// unplugged). A bulk OUT transfer goes to SimulatedDevice.Receive and its answers wait for the next
// bulk IN transfers; a device that restarts (into or out of its bootloader) drops its link, detaches
// and attaches again.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlvoRia.DeviceSimulator;
using Android.Hardware.Usb;
using Sim = AlvoRia.DeviceSimulator.DeviceSimulator;

namespace AlvoRia.Host
{
    public sealed class SimulatedUsbDevices : IUsbDeviceSource
    {
        private readonly List<SimulatedDevice> devices;
        private readonly Dictionary<SimulatedDevice, Link> links = new Dictionary<SimulatedDevice, Link>();
        private readonly HashSet<SimulatedDevice> plugged = new HashSet<SimulatedDevice>();

        public SimulatedUsbDevices(IEnumerable<SimulatedDevice> usbDevices = null)
        {
            devices = (usbDevices ?? Sim.UsbDevices).ToList();
            foreach (var device in devices)
            {
                device.Restarted += (sender, e) => OnRestarted(device);
            }
        }

        /// <summary>How long a device takes to start again after a restart.</summary>
        public static TimeSpan RestartTime { get; set; } = TimeSpan.FromMilliseconds(500);

        public IReadOnlyList<UsbDeviceDescriptor> AttachedDevices
        {
            get
            {
                lock (links)
                {
                    return devices.Where(plugged.Contains).Select(Describe).ToList();
                }
            }
        }

        /// <summary>Plugs the cable of every USB device in (the attach broadcast) or pulls it out
        /// (its link dies, the detach broadcast).</summary>
        public void Plug(bool plugIn)
        {
            foreach (var device in devices)
            {
                lock (links)
                {
                    if (plugIn ? !plugged.Add(device) : !plugged.Remove(device))
                    {
                        continue;
                    }

                    if (!plugIn && links.Remove(device, out var link))
                    {
                        link.Kill();
                    }
                }

                if (plugIn)
                {
                    UsbManager.BroadcastAttached(Describe(device));
                }
                else
                {
                    device.Disconnect();
                    UsbManager.BroadcastDetached(Describe(device));
                }
            }
        }

        public IUsbDeviceLink Open(UsbDeviceDescriptor descriptor)
        {
            var device = AttachedDevices.Any(d => d.DeviceName == descriptor.DeviceName)
                ? devices.FirstOrDefault(d => Describe(d).DeviceName == descriptor.DeviceName)
                : null;
            if (device == null)
            {
                return null;
            }

            lock (links)
            {
                var link = new Link(this, device);
                links[device] = link;
                device.Connect();
                return link;
            }
        }

        private UsbDeviceDescriptor Describe(SimulatedDevice device) => new UsbDeviceDescriptor
        {
            DeviceName = "/dev/bus/usb/001/" + (devices.IndexOf(device) + 2).ToString("000"),
            VendorId = SimulatedDevice.UsbVendorId,
            ProductId = device.UsbProductId,
            ProductName = device.UsbProductName,
            ManufacturerName = device.UsbManufacturerName,
            SerialNumber = device.Serial,
            MaxPacketSize = SimulatedDevice.UsbMaxPacketSize,
        };

        /// <summary>A real device re-enumerates when it restarts: the open link dies, the device
        /// detaches and comes back (with its new product name) once it has started, RestartTime later.</summary>
        private void OnRestarted(SimulatedDevice device)
        {
            lock (links)
            {
                if (links.TryGetValue(device, out var link))
                {
                    link.Kill();
                    links.Remove(device);
                }
            }

            device.Disconnect();
            var descriptor = Describe(device);
            UsbManager.BroadcastDetached(descriptor);
            Task.Delay(RestartTime).ContinueWith(_ => UsbManager.BroadcastAttached(Describe(device)));
        }

        private sealed class Link : IUsbDeviceLink
        {
            private readonly SimulatedUsbDevices owner;
            private readonly SimulatedDevice device;
            private readonly BlockingCollection<byte[]> answers = new BlockingCollection<byte[]>();

            public Link(SimulatedUsbDevices owner, SimulatedDevice device)
            {
                this.owner = owner;
                this.device = device;
            }

            /// <summary>The link is gone (closed, or the device restarted): transfers fail, a
            /// waiting bulk IN returns at once.</summary>
            public void Kill() => answers.CompleteAdding();

            public int BulkOut(int endpointAddress, byte[] data, int length, int timeoutMillis)
            {
                if (answers.IsAddingCompleted)
                {
                    return -1;
                }

                foreach (var answer in device.Receive(data.Take(length).ToArray()))
                {
                    try
                    {
                        answers.Add(answer);
                    }
                    catch (InvalidOperationException)
                    {
                        // The device restarted while answering: the answer is lost with the link.
                    }
                }

                return length;
            }

            public int BulkIn(int endpointAddress, byte[] buffer, int length, int timeoutMillis)
            {
                if (!answers.TryTake(out var answer, timeoutMillis <= 0 ? -1 : timeoutMillis))
                {
                    return -1;
                }

                var count = Math.Min(length, answer.Length);
                Array.Copy(answer, buffer, count);
                return count;
            }

            public void Dispose()
            {
                lock (owner.links)
                {
                    if (owner.links.TryGetValue(device, out var current) && current == this)
                    {
                        owner.links.Remove(device);
                        device.Disconnect();
                    }
                }

                Kill();
            }
        }
    }
}
