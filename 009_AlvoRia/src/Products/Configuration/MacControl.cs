using System.Collections.Generic;
using System.Linq;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// Holds a six-byte MAC address. Edit, list, XML and JSON text all use the hyphenated hex form
    /// from BitConverter, e.g. "00-1A-2B-3C-4D-5E", which SetValue(object) parses back.
    /// </summary>
    public class MacControl : ParameterBaseControl, IKeyboardPrompt
    {
        public const int MAC_LENGTH = 6;

        private byte[] _value;

        public byte[] Value
        {
            // Creates an all-zero array on first read, so EditText and the write message always
            // have six bytes to work with.
            get => _value ?? (_value = new byte[MAC_LENGTH]);
            set => SetProperty(ref _value, value);
        }

        private string terms;

        //gets the terms string
        public override string Terms { get => "MAC_TERMS"; set => terms = value; }
        public Acr.UserDialogs.InputType KeyboardPromptType => Acr.UserDialogs.InputType.Default;
        public override string EditText => System.BitConverter.ToString(Value);
        public override string ListText => EditText;
        public override string XmlExportValue => EditText;
        public override object JsonExportValue => EditText;

        /// <summary>
        /// Sets the value of the MacControl if the value is the right type
        /// </summary>
        /// <param name="value">The wanted value of the MacControl as an object</param>
        /// <returns>True for a successful assignment</returns>
        public override bool SetValue(object value)
        {
            string valueStr = System.Convert.ToString(value);
            try
            {
                // Each hyphen-separated group is parsed as hex, so "00-1A-2B-3C-4D-5E" gives six
                // bytes. An empty group, a non-hex group or one above FF throws, and the catch
                // turns that into the generic error.
                byte[] bytes = valueStr.Split('-').Select(x => byte.Parse(x, System.Globalization.NumberStyles.HexNumber)).ToArray();
                // Five or seven groups parse without error but are rejected here, and Value is
                // left as it was.
                if (bytes.Length != MAC_LENGTH)
                {
                    ErrorText = $"{localizer["CONFIG_CONTROL_ERROR_LENGTH"]} {MAC_LENGTH} {localizer["CONFIG_CONTROL_ERROR_CHARACTER_REQUIRED"]}" +
                                $"\n{localizer["CONFIG_CONTROL_ERROR_FORMAT"]} {localizer[Terms]}";
                    return false;
                }
                Value = bytes;
                ErrorText = null;
                return true;
            }
            catch
            {
                ErrorText = localizer["CONFIG_MAC_CONTROL_UNKNOWN_ERROR"];
                return false;
            }
        }

        /// <summary>
        /// Sets the value of the MacControl
        /// </summary>
        /// <param name="val">MAc value for the allocation</param>
        public bool SetValue(byte[] val)
        {
            if (val.Length == MAC_LENGTH)
            {
                ErrorText = null;
                // Writes into the existing array one element at a time instead of replacing it.
                return SetValue(val[0], val[1], val[2], val[3], val[4], val[5]);
            }
            ErrorText = $"{localizer["CONFIG_CONTROL_ERROR_LENGTH"]} {MAC_LENGTH} {localizer["CONFIG_CONTROL_ERROR_CHARACTER_REQUIRED"]}" +
                        $"\n{localizer["CONFIG_CONTROL_ERROR_FORMAT"]} {localizer[Terms]}";
            return false;
        }

        /// <summary>
        /// Sets the value of the MacControl from its six bytes
        /// </summary>
        /// <param name="b0">Integer value for byte 0 of 6</param>
        /// <param name="b1">Integer value for byte 1 of 6</param>
        /// <param name="b2">Integer value for byte 2 of 6</param>
        /// <param name="b3">Integer value for byte 3 of 6</param>
        /// <param name="b4">Integer value for byte 4 of 6</param>
        /// <param name="b5">Integer value for byte 5 of 6</param>
        /// <returns>True for a successful assignment</returns>
        public bool SetValue(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5)
        {
            if (_value == null)
                _value = new byte[MAC_LENGTH];

            Value[0] = b0;
            Value[1] = b1;
            Value[2] = b2;
            Value[3] = b3;
            Value[4] = b4;
            Value[5] = b5;

            return true;
        }

        /// <summary>
        /// Extracts the data need for the desired parameter and sets its value
        /// </summary>
        /// <param name="messageData">data on a given parameter</param>
        /// <returns>True for a successful assignment</returns>
        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            // In the reply, the MAC starts at offset 4 and fills indices 4 to 9.
            return SetValue(messageData[4 + 0], messageData[4 + 1],
                            messageData[4 + 2], messageData[4 + 3],
                            messageData[4 + 4], messageData[4 + 5]);
        }

        /// <summary>
        /// The base ToString uses the CANopen write path whenever CANDataType is set, so that path
        /// throws for this control.
        /// </summary>
        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            throw new System.NotSupportedException("CANopen style is not supported by the MAC control");
        }

        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            // Write layout is a two-byte parameter id followed by the six MAC bytes, eight bytes
            // in all.
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 2));
            write.AddRange(Value);
            return write.ToArray();
        }

        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            throw new System.NotSupportedException("CANopen style is not supported by the MAC control");
        }

        public override void SetDefaultValue()
        {
            SetValue(0, 0, 0, 0, 0, 0);
        }
    }
}
