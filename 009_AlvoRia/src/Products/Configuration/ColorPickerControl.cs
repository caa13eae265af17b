/*
 * Keeps a colour parameter as a Color and derives everything else from the packed number Value:
 * the "#RRGGBB" list and edit text, the decimal xml and json export, and the ValviMex and CANopen
 * message bytes. Every input, whether a Color, text or device reply, ends in SetValue(Color),
 * which clears ErrorText and rebuilds the colour from its red, green and blue channels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AlvoRia.Services.DeviceConfiguration.Configuration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// A colour, kept on the device as the three bytes red, green and blue (a number 0xRRGGBB).
    /// Alpha is not kept.
    /// </summary>
    public class ColorPickerControl : ParameterBaseControl
    {
        private const int RGB_LENGTH = 3;

        private Color _color = Color.Black;

        private string _terms;

        public Color Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        //the colour as the number 0xRRGGBB
        public uint Value => (uint)(Color.R << 16 | Color.G << 8 | Color.B);

        public override string Terms
        {
            get => _terms ?? string.Empty;
            set => _terms = value;
        }

        public override string XmlExportValue => Value.ToString();

        public override object JsonExportValue => Value;

        /// <summary>
        /// For red 255, green 128 and blue 0, Value is 0xFF8000 (16744448) and this text is
        /// "#FF8000".
        /// </summary>
        public override string EditText => $"#{Value:X6}";

        public override string ListText => EditText;

        /// <summary>
        /// Takes a Color, a number 0xRRGGBB or its decimal text, or "#RRGGBB".
        /// </summary>
        public override bool SetValue(object value)
        {
            if (value is Color color)
            {
                return SetValue(color);
            }

            string str = Convert.ToString(value);
            // With a leading # the rest is read as hex, otherwise as decimal: "#FF8000" and
            // "16744448" give the same colour, but "FF8000" without # fails and sets the error.
            if ((str.StartsWith("#") && uint.TryParse(str.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint rgb)) ||
                uint.TryParse(str, out rgb))
            {
                return SetValue(rgb);
            }

            ErrorText = $"{str} {localizer["CONFIG_CONTROL_ERROR_PATTERN"]} #RRGGBB.";
            return false;
        }

        public bool SetValue(Color color)
        {
            ErrorText = null;
            // Only the three channels are kept, so alpha is always 255 whatever the caller passed.
            Color = Color.FromArgb(color.R, color.G, color.B);
            return true;
        }

        public bool SetValue(uint rgb)
        {
            // Bits above the low 24 are dropped, so 0x1FF8000 gives the same colour as 0xFF8000.
            return SetValue(Color.FromArgb((int)(rgb >> 16 & 0xFF), (int)(rgb >> 8 & 0xFF), (int)(rgb & 0xFF)));
        }

        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            return SetValue(Utils.MergeBytes2Uint(messageData, RGB_LENGTH, 4));
        }

        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            return SetValue(Utils.MergeBytes2Uint(messageData, CANDataType.GetDataLength(), 6));
        }

        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 2));
            // The two-byte parameter id is followed by the colour as RGB_LENGTH bytes.
            write.AddRange(Utils.SplitInt2Bytes(Value, RGB_LENGTH));
            return write.ToArray();
        }

        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 3));
            write.Add((byte)(CANDataType ?? throw new Exception($"Parameter with  parameter ID {ParameterId}, {Name} is missing attribute can-data-type")));
            // Unlike the ValviMex layout, the value length here comes from the data type, not from
            // RGB_LENGTH.
            write.AddRange(Utils.SplitInt2Bytes(Value, CANDataType.GetDataLength()));
            return write.ToArray();
        }

        public override void SetDefaultValue()
        {
            SetValue(Color.Black);
        }
    }
}
