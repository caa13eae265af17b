/*
 * Watches USB attach, detach and permission broadcasts, picks the first attached device with
 * vendor id 10064, and opens a bulk IN/OUT pair on a vendor-specific interface for blocking Read
 * and Write calls. Initialize must run first: it resets state, registers the receiver with the
 * filter built in the constructor and checks for a device already attached, while Disconnect
 * unregisters it. An attach goes through SetupConnectedDevice, a permission request if needed,
 * then ConnectionOpen, which raises USBDeviceEvent on success. Read and Write share devConnection
 * and the endpoints chosen by DeviceValid.
 */
using System;
using Android.Content;
using Android.Hardware.Usb;
using System.Linq;
using Microsoft.Extensions.Logging;
using Android.Runtime;
using Android.App;
using Java.Nio;
using Android.Content.PM;
using Android.OS;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AlvoRia.Services.USB;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using AlvoRia.Services.App;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Droid.Services
{
    [Preserve(AllMembers = true)]
    [UsesLibrary("android.hardware.usb.host", Required = true)]
    [DependencyRegistration(typeof(IUSBAdapter))]
    public class USBAdapter : BroadcastReceiver, IUSBAdapter
    {
        /// <summary>
        /// The same action string is used for the PendingIntent in SetupConnectedDevice and in the
        /// filter, so OnReceive can recognise the permission answer.
        /// </summary>
        private const string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";

        /// <summary>
        /// Set true once an interface is claimed or one of the commands checked in Write is sent;
        /// cleared on detach and in Initialize.
        /// </summary>
        public bool IsUSBFirmwareUpdateAvailable { get; private set; }
        public bool IsInBootloader { get; set; }

        private ILogger logger;
        private IApp app;
        private UsbManager usbManager;
        private UsbDevice usbDevice;
        private UsbDeviceConnection devConnection;
        private UsbInterface devInterface;
        private UsbEndpoint endpointRead;
        private UsbEndpoint endpointWrite;
        /// <summary>
        /// Size of the Read buffer, taken from the bulk IN endpoint, so a single Read never returns
        /// more than this.
        /// </summary>
        private int maxPacketSizeRead;

        private IntentFilter filter;
        private Context context;
        /// <summary>
        /// True when none of the commands checked in Write has been sent since the last detach or
        /// Initialize; it decides whether a detach also raises OnUSBUnplugged.
        /// </summary>
        private bool isUSBUnplugged;

        public event EventHandler<USBFWUArgs> USBDeviceEvent;
        public event EventHandler<USBProtocolMessage> USBDataEvent;
        public event EventHandler OnUSBUnplugged;


        /// <summary>
        /// app must be an Application, because its ApplicationContext is used for the system
        /// service, receiver registration and PendingIntent; the receiver is not registered here.
        /// </summary>
        public USBAdapter(IApp app, ILogger logger)
        {
            this.app = app;
            context = app as Application;
            context = context.ApplicationContext;
            this.logger = logger;

            usbManager = context.GetSystemService(Context.UsbService) as UsbManager;
            if (usbManager == null)
            {
                this.logger.LogError("Failed to access USB manager");
                throw new NullReferenceException("Failed to access USB manager");
            }

            //Setup intent filter for catching connected and disconnected USB devices
            filter = new IntentFilter();
            filter.AddAction(UsbManager.ActionUsbDeviceAttached);
            filter.AddAction(UsbManager.ActionUsbDeviceDetached);
            filter.AddAction(ACTION_USB_PERMISSION);

            IsInBootloader = false;
        }

        private void OnUSBDeviceEvent(USBFWUArgs.StatusType theEvent,int productId)
        {
            USBDeviceEvent?.Invoke(this, new USBFWUArgs(theEvent,productId));
        }

        private void OnUSBDataEvent(USBProtocolMessage message)
        {
            USBDataEvent?.Invoke(this, message);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            logger.LogDebug(intent.Action);
            if (UsbManager.ActionUsbDeviceAttached.Equals(intent.Action))
            {
                logger.LogDebug("Device connected");
                SetupConnectedDevice();
            }
            else if (UsbManager.ActionUsbDeviceDetached.Equals(intent.Action))
            {
                logger.LogDebug("Device disconnected");
                ConnectionClose();
                OnUSBDeviceEvent(USBFWUArgs.StatusType.DeviceRemoved,0);
                // After Initialize the flag is true, so the first detach raises OnUSBUnplugged. If
                // Write sent one of the checked commands before the detach, only DeviceRemoved is
                // raised, and the flag is then set again for the next detach.
                if (isUSBUnplugged)
                {
                    OnUSBUnplugged?.Invoke(this,EventArgs.Empty);
                }
                isUSBUnplugged = true;
                IsUSBFirmwareUpdateAvailable = false;
            }
            else if (ACTION_USB_PERMISSION.Equals(intent.Action))
            {
                //Is result of permission request anwer
                var hasPermission = usbManager.HasPermission(usbDevice);
                // Permission is checked again through UsbManager for the device stored by
                // SetupConnectedDevice; if it was denied, nothing happens until the next attach.
                if (hasPermission)
                {
                    ConnectionOpen(usbDevice);
                }
            }
        }

        private void SetupConnectedDevice()
        {
            //Read all connected devices from usb
            var deviceList = usbManager.DeviceList;

            // When no device matches, FirstOrDefault on the device dictionary yields a default
            // pair whose Value is null, which ends setup.
            var firstDevice = deviceList.FirstOrDefault(item => item.Value.VendorId == 10064);
            if (firstDevice.Value == null) return;

            usbDevice = firstDevice.Value;

            // Bootloader mode is taken from the product name containing "bootloader" in any letter
            // case.
            IsInBootloader = usbDevice.ProductName.ToLower().Contains("bootloader");

            logger.LogInformation("Manufacturer: " + usbDevice.ManufacturerName);
            logger.LogInformation($"VendorId: {usbDevice.VendorId:X}");
            logger.LogInformation($"ProductId: {usbDevice.ProductId:X}");


            // Without permission, the system asks the user and then sends ACTION_USB_PERMISSION,
            // which OnReceive handles by calling ConnectionOpen.
            if (usbManager.HasPermission(usbDevice))
            {
                ConnectionOpen(usbDevice);
            }
            else
            {
                //Request permission to device
                var permissionIntent = PendingIntent.GetBroadcast(context, 0, new Intent(ACTION_USB_PERMISSION),PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                usbManager.RequestPermission(usbDevice, permissionIntent);
            }
        }

        /// <summary>
        /// Scans the interfaces and keeps the first vendor-specific one with both a bulk IN and a
        /// bulk OUT endpoint, storing it and the endpoints in fields used by ConnectionOpen, Read
        /// and Write. An interface with only one direction has its endpoints cleared, so a half
        /// pair is never kept; if several bulk endpoints share a direction, the last one found is
        /// used.
        /// </summary>
        private bool DeviceValid(UsbDevice device)
        {
            logger.LogDebug("Interfaces: " + device.InterfaceCount);

            for (int i = 0; i < device.InterfaceCount; i++)
            {
                devInterface = device.GetInterface(i);

                //Only vendor specific
                if (devInterface.InterfaceClass == UsbClass.VendorSpec)
                {
                    logger.LogDebug("Vendor specific interface found.");

                    //Lookout for pair of bulk endpoints in both directions
                    for (int ep = 0; ep < devInterface.EndpointCount; ep++)
                    {
                        var epoint = devInterface.GetEndpoint(ep);

                        if (epoint.Type == UsbAddressing.XferBulk)
                        {
                            if (epoint.Direction == UsbAddressing.In)
                            {
                                logger.LogDebug("IN Endpoint found");
                                endpointRead = epoint;
                                maxPacketSizeRead = epoint.MaxPacketSize;
                            }
                            else if (epoint.Direction == UsbAddressing.Out)
                            {
                                logger.LogDebug($"OUT Endpoint found: {epoint.MaxPacketSize}");
                                endpointWrite = epoint;
                            }
                            else
                            {
                                logger.LogError($"Unknown endpoint direction: {epoint.Direction}");
                            }
                        }
                    }

                    if (endpointRead == null || endpointWrite == null)
                    {
                        endpointRead = null;
                        endpointWrite = null;
                    }
                    else
                    {
                        break;
                    }

                }
            }

            if (devInterface == null || endpointRead == null || endpointWrite == null)
            {
                logger.LogError("No valid endpoints found.");
                return false;
            }

            logger.LogDebug("Valid device found.");
            return true;
        }

        /// <summary>
        /// Validation, opening and claiming must all succeed before the device is announced; any
        /// failure logs and returns, leaving IsUSBFirmwareUpdateAvailable unchanged.
        /// </summary>
        private void ConnectionOpen(UsbDevice device)
        {
            if (!DeviceValid(device))
            {
                return;
            }

            devConnection = usbManager.OpenDevice(device);

            if (devConnection == null)
            {
                logger.LogError($"Failed to get access to: {device}");
                return;
            }

            // Passing true lets Android detach a kernel driver that holds the interface.
            var claim= true;

            if (!devConnection.ClaimInterface(devInterface, claim))
            {
                logger.LogError("Failed to get access to interface.");
                return;
            }

            logger.LogInformation("Device setup completed successfully.");
            IsUSBFirmwareUpdateAvailable = true;
            OnUSBDeviceEvent(USBFWUArgs.StatusType.DeviceConnected,device.ProductId);
        }

        /// <summary>
        /// Releases the claimed interface before closing; usbDevice and the endpoints stay set
        /// until a later attach overwrites them.
        /// </summary>
        private void ConnectionClose()
        {
            IsInBootloader = false;
            if (devConnection != null)
            {
                if (devInterface != null)
                {
                    devConnection.ReleaseInterface(devInterface);
                }
                devConnection.Close();
                devConnection = null;
            }
        }


        /// <summary>
        /// Performs one bulk IN transfer: it queues a direct buffer, blocks in RequestWait for up
        /// to the timeout (2000 ms unless overridden), then copies the bytes written, given by the
        /// buffer position, into a managed array. For example, a 3-byte reply in a 64-byte buffer
        /// gives a 3-byte array. Returns null when there is no connection, the request cannot be
        /// queued, or an exception occurs.
        /// </summary>
        public byte[] Read(SerialDataCommand command)
        {
            int timeout = command.TimeoutOverride ?? 2000;
            logger.LogInformation("Reading from device");
            if (devConnection == null)
            {
                logger.LogError("No connection available.");
                return null;
            }

            var buffer = ByteBuffer.AllocateDirect(maxPacketSizeRead);
            var request = new UsbRequest();
            try
            {
                request.Initialize(devConnection, endpointRead);
                if (request.Queue(buffer))
                {
                    devConnection.RequestWait(timeout);
                    byte[] response = new byte[buffer.Position()];
                    System.Runtime.InteropServices.Marshal.Copy(buffer.GetDirectBufferAddress(), response, 0, response.Length);

                    logger.LogDebug("response: " + BitConverter.ToString(response));
                    // The event is tagged with the first byte of the command that asked for the
                    // reply, so command.USBMessage.Data must not be empty.
                    if (response.Length>0)
                    {
                        OnUSBDataEvent(new USBProtocolMessage(command.USBMessage.Data[0], response)); ;
                    }
                    else
                    {
                        OnUSBDataEvent(new USBProtocolMessage(command.USBMessage.Data[0]));
                    }
                    
                    return response;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends the whole command in one bulk OUT request and waits up to the timeout. It succeeds
        /// only if RequestWait returns this same request; a timeout or a different request gives
        /// false.
        /// </summary>
        public bool Write(SerialDataCommand command)
        {
            byte[] command_buffer = command.USBMessage.Data;
            int timeout = command.TimeoutOverride ?? 2000;
            if (devConnection == null)
            {
                logger.LogError("No connection available");
                return false;
            }

            if (command_buffer.Length < 1)
            {
                logger.LogError("No command given");
                return false;
            }

            // These first-byte values clear isUSBUnplugged, so the next detach does not raise
            // OnUSBUnplugged, and mark a firmware update as available.
            if (command_buffer[0] == 6 ||
                command_buffer[0] == 113 ||
                command_buffer[0] == 115 ||
                command_buffer[0] == 255)
            {
                isUSBUnplugged = false;
                IsUSBFirmwareUpdateAvailable = true;
            }

            ByteBuffer buffer = ByteBuffer.AllocateDirect(command_buffer.Length);
            buffer.Put(command_buffer);
            UsbRequest reqOut = new UsbRequest();
            reqOut.Initialize(devConnection, endpointWrite);
            var code = reqOut.Queue(buffer, command_buffer.Length);

            logger.LogInformation($"Queue: {code}");
            UsbRequest responseOut = devConnection.RequestWait(timeout);

            if (!reqOut.Equals(responseOut))
            {
                logger.LogError("Failed to send: " + BitConverter.ToString(command_buffer));
                return false;
            }

            // Longer commands log only their first five bytes; an 8-byte command, for example,
            // logs five bytes followed by an ellipsis.
            if (command_buffer.Length < 5)
            {
                logger.LogDebug("Command " + BitConverter.ToString(command_buffer) + " sent successfully");
            }
            else
            {
                byte[] commandOptimized = new byte[5];
                Array.Copy(command_buffer, commandOptimized, 5);
                logger.LogInformation("Command " + BitConverter.ToString(commandOptimized) + "... sent successfully");
            }

            return true;
        }

        /// <summary>
        /// Must be called before any attach can be seen; the call to SetupConnectedDevice covers a
        /// device already plugged in when the receiver is registered.
        /// </summary>
        public void Initialize()
        {
            isUSBUnplugged = true;
            IsUSBFirmwareUpdateAvailable = false;
            // Not exported; system broadcasts and the permission answer sent through this app's
            // PendingIntent still reach this receiver.
            context.RegisterReceiver(this, filter, ReceiverFlags.NotExported);
            SetupConnectedDevice();
        }

        /// <summary>
        /// UnregisterReceiver throws when the receiver is not registered, for example on a second
        /// Disconnect, and the catch only logs it. The USB connection itself is not closed here.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                context.UnregisterReceiver(this);
                isUSBUnplugged = true;
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }
    }
}
