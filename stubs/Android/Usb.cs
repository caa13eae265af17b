// Stand-in for Android's Android.Hardware.Usb namespace (Mono.Android), which can't run here:
// there is no USB host controller, so the attached devices and their bulk endpoints come from
// UsbManager.DeviceSource (the device stand-in plugs in there). Attach and detach broadcasts are
// sent with UsbManager.BroadcastAttached/BroadcastDetached (an attach also starts the activity that
// filters for the device); a permission request is answered at once
// (granted unless GrantPermissionOnRequest is false) with the app's own pending broadcast.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Java.Nio;

namespace Android.Hardware.Usb
{
    public enum UsbClass
    {
        PerInterface = 0,
        Audio = 1,
        Comm = 2,
        Hid = 3,
        CdcData = 10,
        VendorSpec = 255,
    }

    public enum UsbAddressing
    {
        Out = 0,
        XferControl = 0,
        XferIsochronous = 1,
        XferBulk = 2,
        XferInterrupt = 3,
        XferTypeMask = 3,
        NumberMask = 15,
        In = 128,
        DirMask = 128,
    }

    /// <summary>The description of one attached device, as the device stand-in gives it.</summary>
    public sealed class UsbDeviceDescriptor
    {
        public string DeviceName { get; set; } = "/dev/bus/usb/001/002";
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string ManufacturerName { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public UsbClass InterfaceClass { get; set; } = UsbClass.VendorSpec;
        public int InEndpointAddress { get; set; } = 0x81;
        public int OutEndpointAddress { get; set; } = 0x01;
        public int MaxPacketSize { get; set; } = 64;
    }

    /// <summary>What the UsbManager stand-in asks the device side: which devices are attached, and a
    /// link to one for bulk transfers.</summary>
    public interface IUsbDeviceSource
    {
        IReadOnlyList<UsbDeviceDescriptor> AttachedDevices { get; }

        /// <summary>Opens a link to the device, or null when it can't be opened.</summary>
        IUsbDeviceLink Open(UsbDeviceDescriptor device);
    }

    /// <summary>An open link to one device's bulk endpoints.</summary>
    public interface IUsbDeviceLink : IDisposable
    {
        /// <summary>Host to device: returns the bytes sent, or -1 on failure.</summary>
        int BulkOut(int endpointAddress, byte[] data, int length, int timeoutMillis);

        /// <summary>Device to host: fills buffer with at most length bytes and returns how many, or -1
        /// when nothing came within the timeout.</summary>
        int BulkIn(int endpointAddress, byte[] buffer, int length, int timeoutMillis);
    }

    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        private static readonly HashSet<string> Granted = new HashSet<string>();

        internal UsbManager()
        {
        }

        /// <summary>The device side; with none set, no device is attached.</summary>
        public static IUsbDeviceSource DeviceSource { get; set; }

        /// <summary>How the "user" answers a permission request.</summary>
        public static bool GrantPermissionOnRequest { get; set; } = true;

        public virtual IDictionary<string, UsbDevice> DeviceList
        {
            get
            {
                var devices = DeviceSource?.AttachedDevices ?? Array.Empty<UsbDeviceDescriptor>();
                return devices.ToDictionary(d => d.DeviceName, d => new UsbDevice(d));
            }
        }

        /// <summary>Tells the app's receivers that a device was plugged in, and starts the activity
        /// whose USB_DEVICE_ATTACHED filter and device filter match it, as Android does.</summary>
        public static void BroadcastAttached(UsbDeviceDescriptor device)
        {
            Broadcast(ActionUsbDeviceAttached, device);
            AndroidHost.StartActivityForUsbDevice(ActionUsbDeviceAttached, device);
        }

        /// <summary>Tells the app's receivers that a device was unplugged; its permission lapses.</summary>
        public static void BroadcastDetached(UsbDeviceDescriptor device)
        {
            lock (Granted)
            {
                Granted.Remove(device.DeviceName);
            }

            Broadcast(ActionUsbDeviceDetached, device);
        }

        internal static void ResetGrants()
        {
            lock (Granted)
            {
                Granted.Clear();
            }
        }

        public virtual bool HasPermission(UsbDevice device)
        {
            lock (Granted)
            {
                return device != null && Granted.Contains(device.DeviceName);
            }
        }

        public virtual void RequestPermission(UsbDevice device, PendingIntent pi)
        {
            AndroidHost.Post(() =>
            {
                var granted = GrantPermissionOnRequest;
                if (granted)
                {
                    lock (Granted)
                    {
                        Granted.Add(device.DeviceName);
                    }
                }

                pi?.Send(intent =>
                {
                    intent.PutExtra(ExtraDevice, device.DeviceName);
                    intent.PutExtra(ExtraPermissionGranted, granted);
                });
            });
        }

        public virtual UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            if (!HasPermission(device))
            {
                throw new Java.Lang.SecurityException("User has not given permission to device " + device);
            }

            var link = DeviceSource?.Open(device.Descriptor);
            return link == null ? null : new UsbDeviceConnection(link);
        }

        private static void Broadcast(string action, UsbDeviceDescriptor device)
        {
            var intent = new Intent(action);
            intent.PutExtra(ExtraDevice, device?.DeviceName);
            AndroidHost.SendBroadcast(intent);
        }
    }

    public class UsbDevice : Java.Lang.Object
    {
        private readonly UsbInterface usbInterface;

        internal UsbDevice(UsbDeviceDescriptor descriptor)
        {
            Descriptor = descriptor;
            usbInterface = new UsbInterface(descriptor);
        }

        internal UsbDeviceDescriptor Descriptor { get; }

        public string DeviceName => Descriptor.DeviceName;
        public int VendorId => Descriptor.VendorId;
        public int ProductId => Descriptor.ProductId;
        public string ProductName => Descriptor.ProductName;
        public string ManufacturerName => Descriptor.ManufacturerName;
        public string SerialNumber => Descriptor.SerialNumber;
        public int InterfaceCount => 1;

        public UsbInterface GetInterface(int index) => index == 0 ? usbInterface : throw new Java.Lang.IllegalArgumentException("index");

        public override bool Equals(object obj) => obj is UsbDevice other && other.DeviceName == DeviceName;
        public override int GetHashCode() => DeviceName.GetHashCode();

        public override string ToString() =>
            $"UsbDevice[mName={DeviceName},mVendorId={VendorId},mProductId={ProductId},mManufacturerName={ManufacturerName},mProductName={ProductName}]";
    }

    public class UsbInterface : Java.Lang.Object
    {
        private readonly UsbEndpoint[] endpoints;

        internal UsbInterface(UsbDeviceDescriptor descriptor)
        {
            InterfaceClass = descriptor.InterfaceClass;
            endpoints = new[]
            {
                new UsbEndpoint(descriptor.InEndpointAddress, descriptor.MaxPacketSize),
                new UsbEndpoint(descriptor.OutEndpointAddress, descriptor.MaxPacketSize),
            };
        }

        public int Id => 0;
        public UsbClass InterfaceClass { get; }
        public int EndpointCount => endpoints.Length;

        public UsbEndpoint GetEndpoint(int index) => endpoints[index];
    }

    public class UsbEndpoint : Java.Lang.Object
    {
        internal UsbEndpoint(int address, int maxPacketSize)
        {
            Address = address;
            MaxPacketSize = maxPacketSize;
        }

        public int Address { get; }
        public int MaxPacketSize { get; }
        public int EndpointNumber => Address & (int)UsbAddressing.NumberMask;
        public UsbAddressing Direction => (Address & 0x80) != 0 ? UsbAddressing.In : UsbAddressing.Out;
        public UsbAddressing Type => UsbAddressing.XferBulk;
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        private readonly IUsbDeviceLink link;
        private readonly object gate = new object();
        private readonly Queue<UsbRequest> queued = new Queue<UsbRequest>();
        private bool closed;

        internal UsbDeviceConnection(IUsbDeviceLink link)
        {
            this.link = link;
        }

        public bool ClaimInterface(UsbInterface usbInterface, bool force) => !closed;

        public bool ReleaseInterface(UsbInterface usbInterface) => !closed;

        public void Close()
        {
            lock (gate)
            {
                if (!closed)
                {
                    closed = true;
                    queued.Clear();
                    link.Dispose();
                }
            }
        }

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout) => BulkTransfer(endpoint, buffer, 0, length, timeout);

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            if (closed)
            {
                return -1;
            }

            if (endpoint.Direction == UsbAddressing.In)
            {
                var data = new byte[length];
                var read = link.BulkIn(endpoint.Address, data, length, timeout);
                if (read > 0)
                {
                    Array.Copy(data, 0, buffer, offset, read);
                }

                return read;
            }

            var chunk = new byte[length];
            Array.Copy(buffer, offset, chunk, 0, length);
            return link.BulkOut(endpoint.Address, chunk, length, timeout);
        }

        public UsbRequest RequestWait() => RequestWait(long.MaxValue / 2);

        /// <summary>Carries out the oldest queued request; null when it did not finish in time.</summary>
        public UsbRequest RequestWait(long timeout)
        {
            UsbRequest request;
            lock (gate)
            {
                if (closed || queued.Count == 0)
                {
                    return null;
                }

                request = queued.Dequeue();
            }

            var millis = (int)Math.Min(int.MaxValue, Math.Max(0, timeout));
            return request.Complete(link, millis) ? request : null;
        }

        internal bool Enqueue(UsbRequest request)
        {
            lock (gate)
            {
                if (closed)
                {
                    return false;
                }

                queued.Enqueue(request);
                return true;
            }
        }
    }

    public class UsbRequest : Java.Lang.Object
    {
        private UsbDeviceConnection connection;
        private ByteBuffer buffer;
        private int length;
        private bool fromStart;

        public UsbEndpoint Endpoint { get; private set; }
        public Java.Lang.Object ClientData { get; set; }

        public bool Initialize(UsbDeviceConnection connection, UsbEndpoint endpoint)
        {
            this.connection = connection;
            Endpoint = endpoint;
            return connection != null && endpoint != null;
        }

        /// <summary>Queues a transfer of the buffer's remaining bytes (from its position).</summary>
        public bool Queue(ByteBuffer buffer)
        {
            this.buffer = buffer;
            length = buffer.Remaining();
            fromStart = false;
            return connection != null && connection.Enqueue(this);
        }

        /// <summary>The older form: transfers length bytes from the start of the buffer.</summary>
        public bool Queue(ByteBuffer buffer, int length)
        {
            this.buffer = buffer;
            this.length = length;
            fromStart = true;
            return connection != null && connection.Enqueue(this);
        }

        public void Close()
        {
            connection = null;
        }

        /// <summary>Does the transfer; an IN transfer writes the bytes at the buffer's position and
        /// moves the position past them, as the device does.</summary>
        internal bool Complete(IUsbDeviceLink link, int timeoutMillis)
        {
            var start = fromStart ? 0 : buffer.Position();
            if (Endpoint.Direction == UsbAddressing.In)
            {
                var data = new byte[length];
                var read = link.BulkIn(Endpoint.Address, data, length, timeoutMillis);
                if (read < 0)
                {
                    return false;
                }

                buffer.WriteAt(start, data, 0, read);
                buffer.Position(start + read);
                return true;
            }

            var bytes = new byte[length];
            buffer.ReadAt(start, bytes, 0, length);
            var sent = link.BulkOut(Endpoint.Address, bytes, length, timeoutMillis);
            if (sent < 0)
            {
                return false;
            }

            if (!fromStart)
            {
                buffer.Position(start + sent);
            }

            return true;
        }
    }
}
