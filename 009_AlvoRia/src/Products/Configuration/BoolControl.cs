/*
 * Turns an on/off parameter into what the configuration needs: list and edit text, xml and json
 * export as 1/0, and the ValviMex and CANopen parameter message bytes. Every way in, whether user
 * text, an imported value or a device reply, ends in SetValue(bool). That method clears the error
 * text and sets Value, so a change notification fires only when the value really changes.
 */
using System;
using System.Collections.Generic;
using AlvoRia.Services.DeviceConfiguration.Configuration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// An on/off parameter. On the device it is a two-byte value, 0 for off and 1 for on; any
    /// other value reads as on.
    /// </summary>
    public class BoolControl : ParameterBaseControl
    {
        private bool _value;

        private string _terms;

        public bool Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public override string Terms
        {
            get => _terms ?? string.Empty;
            set => _terms = value;
        }

        public override string XmlExportValue => Value ? "1" : "0";

        public override object JsonExportValue => Value ? 1 : 0;

        public override string EditText => ListText;

        public override string ListText => localizer[Value ? "YES" : "NO"];

        /// <summary>
        /// Takes a bool, a number (0 is off) or the text "true"/"false".
        /// </summary>
        public override bool SetValue(object value)
        {
            if (value is bool b)
            {
                return SetValue(b);
            }

            // Convert.ToString turns null into an empty string, which fails both parses below and
            // ends in the error text.
            string str = Convert.ToString(value);
            if (bool.TryParse(str, out b))
            {
                return SetValue(b);
            }

            // The text is read as a number only after the bool parse fails: "5" turns the
            // parameter on and "0" turns it off, while "-1" or "1.5" fails and sets the error.
            if (ulong.TryParse(str, out ulong number))
            {
                return SetValue(number != 0);
            }

            // Value stays as it was; only ErrorText tells the caller why false was returned.
            ErrorText = $"{localizer["CONFIG_OPTION_CONTROL_ERROR_KEY_PREFIX"]} {str} {localizer["CONFIG_OPTION_CONTROL_ERROR"]}";
            return false;
        }

        public bool SetValue(bool value)
        {
            ErrorText = null;
            Value = value;
            return true;
        }

        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            // Two bytes of the reply are merged into one number, and any non-zero number reads as
            // on, as in the text parse.
            return SetValue(Utils.MergeBytes2Uint(messageData, 2, 4) != 0);
        }

        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            return SetValue(Utils.MergeBytes2Uint(messageData, CANDataType.GetDataLength(), 6) != 0);
        }

        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 2));
            write.AddRange(Utils.SplitInt2Bytes(Value ? 1 : 0, 2));
            return write.ToArray();
        }

        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 3));
            // The layout is three bytes of parameter id, one byte of data type, then the value in
            // as many bytes as that type has. Without a data type the message cannot be built, so
            // it throws.
            write.Add((byte)(CANDataType ?? throw new Exception($"Parameter with  parameter ID {ParameterId}, {Name} is missing attribute can-data-type")));
            write.AddRange(Utils.SplitInt2Bytes(Value ? 1 : 0, CANDataType.GetDataLength()));
            return write.ToArray();
        }

        public override void SetDefaultValue()
        {
            SetValue(false);
        }
    }
}
