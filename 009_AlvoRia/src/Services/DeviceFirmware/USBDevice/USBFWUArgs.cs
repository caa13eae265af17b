using System;

namespace AlvoRia.Services.DeviceFirmware.USBDevice
{
    /// <summary>
    /// Define the class for the USBFWU event.
    /// </summary>
    public class USBFWUArgs : EventArgs
    {        
        /// <summary>
        /// Gets a event status.
        /// </summary>
        public StatusType Status { get; private set; }

        /// <summary>
        /// Gets a event message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets a new device product Id.
        /// </summary>
        public int ProductId { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="status">
        /// Set status type.
        /// </param>
        /// <param name="message">
        /// Set message strings.
        /// </param>
        public USBFWUArgs(StatusType status, string message)
        {
            // This constructor leaves ProductId at 0. ProductId only carries a value on events
            // built with the product-id constructor.
            this.Status = status;
            this.Message = message;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="status">
        /// Set status type.
        /// </param>
        /// <param name="productId">
        /// Set a ProductId.
        /// </param>
        public USBFWUArgs(StatusType status, int productId)
        {
            // Message stays null here. Events that carry a product id have no text.
            this.Status = status;
            this.ProductId = productId;
        }

        /// <summary>
        /// Define the enum for event type.
        /// </summary>
        public enum StatusType
        {
            /// <summary>
            /// Connected
            /// </summary>
            Connected,

            /// <summary>
            /// Download successful
            /// </summary>
            Success,

            /// <summary>
            /// Download failed
            /// </summary>
            Failed,

            /// <summary>
            /// Disconnected
            /// </summary>
            Disconnected,

            /// <summary>
            /// Update device information
            /// </summary>
            UpdateDeviceInfo,

            /// <summary>
            /// The names the USB adapter reports a plugged and an unplugged device under
            /// </summary>
            DeviceConnected = Connected,
            DeviceRemoved = Disconnected
        }
    }
}
