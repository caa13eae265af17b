using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using AlvoRia.Services.DeviceConfiguration.Configuration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// Unsigned value of up to 64 bits. When ValidationPattern is set it is checked against that
    /// pattern, otherwise against Min and Max. Subclasses can change how values are parsed and
    /// shown through NumberStyle and ToStringFormat.
    /// </summary>
    public class NumericControl : ParameterBaseControl, IKeyboardPrompt
    {
        private ulong _value;

        private string _terms;

        //gets or sets the minimum value that should be assigned to this control
        [XmlAttribute("Min")] public ulong? Min { get; set; }

        //gets or sets the maximum value that should be assigned to this control
        [XmlAttribute("Max")] public ulong? Max { get; set; }

        //gets or sets a string consisting of integers and/or value-ranges written in the format (integer(-integer)?)(,(integer(-integer)?))*
        //e.g. 1-3,5,8-10
        [XmlAttribute("ValidationPattern")] public string ValidationPattern { get; set; }

        /// <summary>
        /// Gets or sets the Value of the control
        /// </summary>
        public ulong Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// Gets the terms string
        /// </summary>
        public override string Terms
        {
            get
            {
                // Without a pattern the range text is rebuilt on every read and not cached, so
                // later changes to Min, Max or Length are shown. With Length 2 and no bounds it
                // reads "0 - 65535". A pattern is cached in _terms.
                if (_terms == null)
                {
                    if (ValidationPattern == null)
                        return $"{(Min ?? 0).ToString(ToStringFormat)}" +
                               $" - {(Max ?? (ulong)Math.Pow(2, PayloadLength * 8) - 1).ToString(ToStringFormat)}";
                    _terms = ValidationPattern;
                }

                return _terms;
            }
            set => _terms = value;
        }

        public virtual Acr.UserDialogs.InputType KeyboardPromptType => Acr.UserDialogs.InputType.Number;

        //number style used when parsing values and validation patterns
        protected virtual NumberStyles NumberStyle => NumberStyles.Integer;

        //format used when the value is shown or exported
        protected virtual string ToStringFormat => "D";

        public override string XmlExportValue => Value.ToString(ToStringFormat);

        public override object JsonExportValue => Value;

        public override string EditText => Value.ToString(ToStringFormat);
        public override string ListText => Value.ToString(ToStringFormat);
        private ulong min => !Min.HasValue ? (ulong)0 : Min.Value;
        /// <summary>
        /// With no Max, the upper bound is the largest value that fits in PayloadLength bytes: 1
        /// byte gives 255, 4 bytes give 4294967295.
        /// </summary>
        private ulong max => !Max.HasValue ? (ulong)Math.Pow(2, PayloadLength * 8) - 1 : Max.Value;

        //number of bytes used of parameter payload
        public int PayloadLength => CANDataType == null ? Length : CANDataType.GetDataLength();

        //little or big endian
        [XmlAttribute("Endian")] public Endian Endian { get; set; } = Endian.Little;

        //length of values
        [XmlAttribute("Length")] public int Length { get; set; } = 2;

        /// <summary>
        /// Validates a value by the minumum and maximum
        /// </summary>
        /// <param name="value">Inputed number</param>
        /// <returns>See if the number within the bounderies</returns>
        private bool ValidateByMinMax(ulong value)
        {
            // Both bounds are inclusive.
            return value.CompareTo(this.min) >= 0 && value.CompareTo(this.max) <= 0;
        }

        /// <summary>
        /// Validates a value if it is within the Pattern set for the input
        /// </summary>
        /// <param name="value">Inputed number</param>
        /// <returns>See if the number is within the set pattern</returns>
        protected virtual bool ValidateByPattern(IComparable value)
        {
            // "1-3,5,8-10" accepts 1, 2, 3, 5, 8, 9 and 10. Spaces are removed and bounds are
            // parsed with NumberStyle. An empty or unparsable part throws, and so does a part with
            // more than one hyphen.
            string[] pattern = ValidationPattern.Split(',');
            foreach (string s in pattern)
            {
                string[] range = s.Replace(" ", "").Split('-');
                if (range.Length == 1)
                {
                    ulong u1 = ulong.Parse(range[0], NumberStyle);
                    // CompareTo against a ulong bound needs the value to be a boxed ulong, which
                    // is what ValidateValue passes.
                    if (value.CompareTo(u1) == 0)
                        return true;
                }
                else if (range.Length == 2)
                {
                    ulong u1 = ulong.Parse(range[0], NumberStyle);
                    ulong u2 = ulong.Parse(range[1], NumberStyle);

                    if (value.CompareTo(u1) >= 0 && value.CompareTo(u2) <= 0)
                        return true;
                }
                else
                    throw new Exception("Invalid Validation pattern!");
            }

            return false;
        }

        /// <summary>
        /// Validates a value by which method that HasValue, either With ValidationPattern or by Min and Max
        /// </summary>
        /// <param name="value">inputed value</param>
        /// <returns>Whether the values are within the bounderies</returns>
        private bool ValidateValue(ulong value)
        {
            // When a pattern is set, Min and Max are ignored.
            if (ValidationPattern != null)
                return ValidateByPattern(value);
            return ValidateByMinMax(value);
        }

        /// <summary>
        /// Sets the value of object if it is a uint or string that can be parsed to a uint
        /// </summary>
        /// <param name="value">Value of a class object</param>
        /// <returns>True for when the assignment is successful</returns>
        public override bool SetValue(object value)
        {
            string valStr = Convert.ToString(value);
            return SetValue(valStr);
        }

        /// <summary>
        /// Sets the value of object if it is a uint or string that can be parsed to a uint
        /// </summary>
        /// <param name="svalue">Stringed value of the object</param>
        /// <returns>True for when the assignment is successful</returns>
        public virtual bool SetValue(string svalue)
        {
            // A string that does not parse returns false without touching ErrorText. Negative
            // numbers never parse as ulong.
            return
                ulong.TryParse(svalue, NumberStyle, null, out ulong value) && SetValue(value);
        }

        /// <summary>
        /// Sets the value when it is within the Validation pattern
        /// </summary>
        /// <param name="value">Unsigned int value that is being set</param>
        /// <returns>True for when the assignment is successful</returns>
        public bool SetValue(ulong value)
        {
            // On rejection Value keeps its previous content.
            if (!ValidateValue(value))
            {
                if (ValidationPattern == null)
                    ErrorText = $"{value} {localizer["CONFIG_NUMERIC_CONTROL_ERROR_RANGE"]} {min} - {max}.";
                else
                    ErrorText = $"{value} {localizer["CONFIG_CONTROL_ERROR_PATTERN"]} " +
                        $"{localizer[Terms]}.";
                return false;
            }
            ErrorText = null;
            Value = value;
            return true;
        }

        
        /// <summary>
        /// Sets the value of the NumericControl object from ValviMex style
        /// </summary>
        /// <param name="messageData">Data sent and received from the parameter</param>
        /// <returns>True if the assignment didn't fail</returns>
        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            // Reads Length bytes starting at offset 4 of the reply.
            return SetValue(Utils.MergeBytes2Ulong(messageData, Length, 4));
        }

        /// <summary>
        /// Sets the value of the NumericControl object from CanOpen style
        /// </summary>
        /// <param name="messageData">Data sent and received from the parameter</param>
        /// <returns>True if the assignment didn't fail</returns>
        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            // Requires CANDataType. A null CANDataType throws here instead of returning false.
            ulong value = PrepareBytesToUlongDataForCan(messageData, Endian, this.CANDataType.GetDataLength());
            return SetValue(value);
        }

        //method that takes the payload bytes of a CAN reply and returns them as an unsigned 64
        internal static ulong PrepareBytesToUlongDataForCan(IEnumerable<byte> byteData, Endian endian, int dataLength)
        {
            // The CAN payload starts at offset 6. Only the data-type length is taken, and the
            // slice is merged from its own offset 0.
            return Utils.MergeBytes2Ulong(byteData.Skip(6).Take(dataLength), dataLength, 0);
        }

        /// <summary>
        /// Gets the message data to change the parameters value in ValviMex style
        /// </summary>
        /// <returns>bytes for the write parameter message</returns>
        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 2));
            // The value is passed as a long so the full unsigned range of Length bytes is written.
            write.AddRange(Utils.SplitInt2Bytes((long)Value, Length));
            return write.ToArray();
        }

        /// <summary>
        /// Gets the message data to change the parameters value in CanOpen style
        /// </summary>
        /// <returns>bytes for the write parameter message</returns>
        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            // CAN layout is a three-byte id, one data-type byte, then the value in data-type
            // length. After ShiftIndexIntoParameterId the id's low byte is the index.
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 3));
            write.Add((byte)(CANDataType ?? throw new Exception($"Parameter with  parameter ID {ParameterId}, {Name} is missing attribute can-data-type")));
            write.AddRange(Utils.SplitInt2Bytes((long)Value, this.CANDataType.GetDataLength()));
            return write.ToArray();
        }

        /// <summary>
        /// Sets the default value for the Numeric control
        /// </summary>
        public override void SetDefaultValue()
        {
            // Min is nullable, so this resolves to SetValue(object). With no Min set, the
            // converted text does not parse and Value is left unchanged.
            SetValue(Min);
        }
    }
}
