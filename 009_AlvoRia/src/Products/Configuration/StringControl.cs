/*
 * Holds one text configuration parameter whose pattern, display text and keyboard come from a
 * StringControlSubType picked by name at run time. Device messages in two framings are cut to
 * their payload and truncated at the first NUL, then passed to SetValue, which checks the pattern
 * before storing. Write messages carry the parameter ID, then either the subtype's own encoding or
 * the Latin-1 bytes of the value. SubType exists only after the numbered constructor or Initialize
 * has run, so members that use it depend on one of them.
 */
using Acr.UserDialogs;
using AlvoRia.Products.Configuration.StringControlSubTypes;
using AlvoRia.Services.DeviceConfiguration.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AlvoRia.Products.Configuration
{
    public class StringControl : ParameterBaseControl, IKeyboardPrompt
    {
        private string _subTypeName;

        [System.Xml.Serialization.XmlAttribute("Type")]
        public string SubTypeName
        {
            // Falls back to "Generic" when no Type attribute was given, and stores that default.
            get { _subTypeName = _subTypeName ?? "Generic"; return _subTypeName; }
            set { _subTypeName = value; }
        }

        public string _value;

        public string Value
        {
            get { return _value ?? (_value=""); }
            set { SetProperty(ref _value, value); }
        }

        public override string EditText
        {
            get { return SubType.GetEditText(Value); }
        }

        public override string ListText
        {
            get { return SubType.GetListText(Value); }
        }

        private string _terms;
        public override string Terms
        {
            get { _terms = _terms ?? SubType.Terms; return _terms; }
            set { _terms = value; }
        }

        public InputType KeyboardPromptType => SubType.KeyboardPromptType;

        public override string XmlExportValue
        {
            get { return Value; }
        }

        public override object JsonExportValue
        {
            get { return Value; }
        }

        public StringControlSubType SubType { get; private set; }

        public StringControl() { }
        public StringControl(int parameterId)
        {
            ParameterId = parameterId;
            SubType = CreateSubTypeInstance();
        }

        public override void Initialize(object bindContext, ConfigurationHandler configurationHandler, GroupControl parent = null,
            Configuration configuration = null)
        {
            // Rebuilt here because SubTypeName may be set after construction, as by XML
            // deserialization or an object initializer, and must take effect before the base
            // initialization.
            SubType = CreateSubTypeInstance();
            base.Initialize(bindContext, configurationHandler, parent, configuration);
        }

        /// <summary>
        /// Looks up a type in this control's assembly whose name equals SubTypeName exactly and
        /// whose namespace is that of StringControlSubType; if none matches, Find yields null and
        /// AsType throws.
        /// </summary>
        public StringControlSubType CreateSubTypeInstance()
        {
            var nameSpace = typeof(StringControlSubType).GetTypeInfo().Namespace;
            return (StringControlSubType)Activator.CreateInstance(this.GetType().GetTypeInfo().Assembly.DefinedTypes.ToList()
                .Find(typeInfo => typeInfo.Name.Equals(SubTypeName) && typeInfo.Namespace.Equals(nameSpace)).AsType());
        }

        public override bool SetValue(object value)
        {
            var str = Convert.ToString(value);
            return SetValue(str);
        }

        /// <summary>
        /// Value changes only when the NUL-stripped text matches the pattern; otherwise it is kept
        /// and ErrorText names the rejected text, the localized pattern message and the localized
        /// terms. Example: with Pin, "12a4" returns false.
        /// </summary>
        public bool SetValue(string s)
        {
            s = s.Replace("\0", string.Empty);
            if (SubType.CheckRegex(s))
            {
                ErrorText = null;
                Value = s;
                return true;
            }
            ErrorText = s + " " + localizer["CONFIG_CONTROL_ERROR_PATTERN"] + " " + localizer[Terms] + ".";
            return false;
        }

        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            // Drops the first four bytes and the last one; data is one element longer than the
            // copy, so its final element stays 0. Example: 10 bytes in give data of 6, with bytes
            // 4 to 8 copied.
            var data = new byte[messageData.Length-4];
            Array.Copy(messageData, 4, data, 0, messageData.Length-5);

            // Zeroes everything after the first NUL so that SetValue, which removes NULs, yields
            // "AB" from "AB\0CD" rather than "ABCD".
            bool ignoreRemainingBytes = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (ignoreRemainingBytes)
                    data[i] = 0;
                else
                    ignoreRemainingBytes = data[i] == 0;
            }

            var str = Utils.Latin1Bytes2Utf8String(data);
            return SetValue(str);
        }

        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            // Same as the other framing, but six leading bytes and the last one are dropped.
            var data = new byte[messageData.Length - 6];
            Array.Copy(messageData, 6, data, 0, messageData.Length - 7);

            bool ignoreRemainingBytes = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (ignoreRemainingBytes)
                    data[i] = 0;
                else
                    ignoreRemainingBytes = data[i] == 0;
            }

            var str = Utils.Latin1Bytes2Utf8String(data);
            return SetValue(str);
        }

        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var data = new List<Byte>();
            data.AddRange(Utils.SplitInt2Bytes(ParameterId, 2));
            // The subtype may write the value itself and return true; otherwise the Latin-1 bytes
            // follow the two ID bytes.
            var dataHasBeenSet = SubType.OverrideGetSlProtocolMessageData(Value, data);
            if (!dataHasBeenSet)
                data.AddRange(Utils.Utf8Str2Latin1Bytes(Value));
            return data.ToArray();
        }

        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            var data = new List<Byte>();
            data.AddRange(Utils.SplitInt2Bytes(ParameterId, 3));
            // Throws when CANDataType is unset, since the type byte must follow the three ID
            // bytes.
            data.Add((byte)(CANDataType ?? throw new Exception(
                             $"Parameter with  parameter ID {ParameterId}, {Name} is missing attribute can-data-type")));
            var bytes = Utils.Utf8Str2Latin1Bytes(Value);
            // An empty value is still sent as one zero byte.
            if (bytes.Length == 0)
                bytes = new byte[1];
            data.AddRange(bytes);
            return data.ToArray();
        }

        public override void SetDefaultValue()
        {
            SetValue("");
        }
    }


}
