/*
 * Contract for a USB link to a device. It adds bootloader and firmware-update state, the product
 * id, device, unplug and message events, and explicit initialize and disconnect steps to the base
 * communication interface.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using System;
using System.Threading.Tasks;

namespace AlvoRia.Services.USB
{
    public partial interface IUSBCom : IComIf
    {
        bool IsPhony { get; }
        int ProductId { get; }

        bool IsInBootloader { get; }
        bool IsUSBFirmwareUpdateAvailable { get; }
        bool HideDisconnectView { set; }

        event EventHandler<USBFWUArgs> USBDeviceEvent;
        event EventHandler OnUSBUnplugged;
        event EventHandler<USBProtocolMessage> MessageReceived;

        void Initialize();
        Task Disconnect();
    }
}
