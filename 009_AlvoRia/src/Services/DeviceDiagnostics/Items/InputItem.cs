/*
 * Diagnostics entry that shows one boolean input read from status messages. OnValueUpdated either
 * decodes a masked bit from the message or hands the message and the item to a caller-supplied
 * delegate, which can rewrite Name and Value itself. Name and Value raise PropertyChanged only
 * when the stored value changes, so repeated identical status messages cause no UI updates.
 */
using AlvoRia.ComInterfaces;
using System;
using System.ComponentModel;

namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class InputItem : INotifyPropertyChanged, IDeviceDiagnosticsItem
    {
        public string Tag { get; set; }
        string name;
        public string Name { 
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        /// <summary>
        /// Image is a plain field and raises no change event.
        /// </summary>
        public string Image;

        bool val;
        public bool Value 
        { 
            get
            {
                return val;
            }
            set
            {
                if (val != value)
                {
                    val = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        /// <summary>
        /// Set only by constructors; the constructors without positions leave both at 0.
        /// </summary>
        public int BytePosition { get; private set; }
        public int BitPosition { get; private set; }

        /// <summary>
        /// When set, this delegate replaces the built-in bit decoding entirely, and this class then
        /// does not read BytePosition or BitPosition.
        /// </summary>
        Action<SlProtocolMessage, InputItem> onValueUpdatedOverride;

        public InputItem(string name, string image)
        {
            Tag = string.Empty;
            Name = name;
            Image = image;
        }

        public InputItem(string tag, string name, string image)
        {
            Tag = tag;
            Name = name;
            Image = image;
        }

        public InputItem(string tag, string name, string image, Action<SlProtocolMessage, InputItem> onValueUpdatedOverride)
        {
            Tag = tag;
            Name = name;
            Image = image;
            this.onValueUpdatedOverride = onValueUpdatedOverride;
        }

        public InputItem(string name, string image, int bitPosition, int bytePosition)
        {
            Tag = string.Empty;
            Name = name;
            Image = image;
            BitPosition = bitPosition;
            BytePosition = bytePosition;
        }

        public InputItem(string name, string image, int bitPosition, int bytePosition, Action<SlProtocolMessage, InputItem> onValueUpdatedOverride)
        {
            Tag = string.Empty;
            Name = name;
            Image = image;
            BitPosition = bitPosition;
            BytePosition = bytePosition;
            this.onValueUpdatedOverride = onValueUpdatedOverride;
        }

        public InputItem(string tag, string name, string image, int bitPosition, int bytePosition)
        {
            Tag = tag;
            Name = name;
            Image = image;
            BitPosition = bitPosition;
            BytePosition = bytePosition;
        }

        public InputItem(string tag, string name, string image, int bitPosition, int bytePosition, Action<SlProtocolMessage, InputItem> onValueUpdatedOverride)
        {
            Tag = tag;
            Name = name;
            Image = image;
            BitPosition = bitPosition;
            BytePosition = bytePosition;
            this.onValueUpdatedOverride = onValueUpdatedOverride;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnValueUpdated(SlProtocolMessage message)
        {
            // BitPosition is used as a mask, not a bit index: with BytePosition 2 and BitPosition
            // 32, a byte of 0x30 gives 0x30 & 32 = 32, so Value becomes true. With both left at 0
            // the mask is 0 and Value stays false.
            if (onValueUpdatedOverride is null)
                Value = Convert.ToBoolean(message[BytePosition] & BitPosition);
            else
                onValueUpdatedOverride.Invoke(message, this);
        }

        public void OnEnabledUpdated(bool enabled)
        {
            return;
        }
    }
}
