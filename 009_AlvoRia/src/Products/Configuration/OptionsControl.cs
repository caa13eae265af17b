using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AlvoRia.Services.DeviceConfiguration.Configuration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// The value is the integer key of one entry in Options, which is built from the named options
    /// list during Initialize.
    /// </summary>
    public class OptionsControl : ParameterBaseControl
    {
        private int _value;

        private string _terms;

        //name of a list containing a set of key-value pairs that should be included in the options list 
        [XmlAttribute("Options")] public string XmlOptionsListName { get; set; }

        

        //gets or sets a value dependant on the choice of key
        public int Value { get => _value; set => SetProperty(ref _value, value); }

        //gets the indexed position of the key as an integer based on the choice of value
        public int KeyIndex
        {
            get
            {
                // Positions follow the dictionary's enumeration order. -1 means Value is not a
                // key.
                int i = 0;

                foreach (KeyValuePair<int, string> pair in Options)
                {
                    if (pair.Key == Value)
                    {
                        return i;
                    }

                    i++;
                }

                return -1;
            }
            // Uses the same enumeration order as the getter. An index outside the key count throws
            // ArgumentOutOfRangeException.
            set => Value = Options.Keys.ToList()[value];
        }

        //gets the terms if any
        public override string Terms
        {
            get
            {
                if (_terms == null)
                    return string.Empty;
                return _terms;
            }
            set => _terms = value;
        }

        //gets or sets A dictionary of key-value pairs to be used for the selectable option-control.
        [XmlIgnore] public OptionsList OptionsList { get; set; }
        [XmlIgnore] public Dictionary<int, string> Options { get; set; }
        public override string EditText => ListText;

        public override string ListText
        {
            get
            {
                // A value that is not a key shows as empty text instead of throwing.
                if (!Options.ContainsKey(Value))
                    return "";
                return Options[Value];
            }
        }

        public override string XmlExportValue => Value.ToString();

        public override object JsonExportValue => Value;
        //Constructor
        public OptionsControl() { }

        //Constructor which takes it parameter Id
        public OptionsControl(int parameterId)
        {
            this.ParameterId = parameterId;
        }

        public override void Initialize(object bindContext, ConfigurationHandler configurationHandler, GroupControl parent, Configuration configuration)
        {
            // Options must exist before base.Initialize, because that runs SoftReset and the
            // bind-context assignment, and both check values against Options.
            this.SetOptionsList(configuration, this.XmlOptionsListName);
            base.Initialize(bindContext, configurationHandler, parent, configuration);
        }

        /// <summary>
        /// sets the value of the OptionsControl as an object, not as a boolean
        /// </summary>
        /// <param name="value">The object that you are parsing to be an integer</param>
        /// <returns>True, if the assignment is successful, else false if it has already been assigned</returns>
        public override bool SetValue(object value)
        {
            // Convert.ToInt32 throws for non-numeric text. The exception is not caught here.
            int ivalue = Convert.ToInt32(value);

            if (this.Options.ContainsKey(ivalue))
            {
                ErrorText = null;
                Value = ivalue;
                return true;
            }
            else
                ErrorText = $"{localizer["CONFIG_OPTION_CONTROL_ERROR_KEY_PREFIX"]} {ivalue} {localizer["CONFIG_OPTION_CONTROL_ERROR"]}";
            
            return false;
        }

        /// <summary>
        /// Sets the key index of the OptionsControl to a given value
        /// </summary>
        /// <param name="i">The integer value for the index</param>
        /// <returns>True, if the assignment is successful</returns>
        public bool SetKeyIndex(int i)
        {
            // -1 is rejected up front, since KeyIndex reports -1 when nothing matches.
            if (i == -1)
            {
                ErrorText = $"{localizer["CONFIG_OPTION_CONTROL_ERROR_KEY_PREFIX"]} {i} {localizer["CONFIG_OPTION_CONTROL_ERROR"]}";
                return false;
            }
            // If the entry at index i has the key -1, the previous value is restored and false is
            // returned, with ErrorText left unchanged.
            int mval = Value;
            this.KeyIndex = i;
            if (Value == -1)
            {
                Value = mval;
                return false;
            }
            ErrorText = null;
            return true;
        }
        
        /// <summary>
        /// Sets the values for the OptionsControl when using the ValviMex Style
        /// </summary>
        /// <param name="messageData">Every bit of data regarding a parameter</param>
        /// <returns>True or false, based on whether or not the assignment was succesful</returns>
        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            // Reads two bytes at offset 4, matching the two-byte value this control writes.
            return SetValue((Utils.MergeBytes2Uint(messageData, 2, 4)));
        }

        /// <summary>
        /// Sets the values for the OptionsControl when using the CanOpen style
        /// </summary>
        /// <param name="messageData">Every bit of data regarding a parameter</param>
        /// <returns>True or false, based on whether or not the assignment was succesful</returns>
        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            // The CAN payload starts at offset 6. Its length comes from CANDataType, which must be
            // set.
            return SetValue(Utils.MergeBytes2Uint(messageData, CANDataType.GetDataLength(), 6));
        }

        /// <summary>
        /// Gets the message data to change the parameters value in ValviMex style
        /// </summary>
        /// <returns>bytes for the write parameter message</returns>
        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(this.ParameterId, 2));
            // ValviMex layout is a two-byte id plus a two-byte value, four bytes in all.
            write.AddRange(Utils.SplitInt2Bytes(Value, 2));
            return write.ToArray();
        }

        /// <summary>
        /// Gets the message data to change the parameters value in CanOpen style
        /// </summary>
        /// <returns>bytes for the write parameter message</returns>
        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(this.ParameterId, 3));
            write.Add((byte)(CANDataType ?? throw new Exception($"Parameter with  parameter ID {ParameterId}, {Name} is missing attribute can-data-type")));
            write.AddRange(Utils.SplitInt2Bytes(Value, CANDataType.GetDataLength()));
            return write.ToArray();
        }

        /// <summary>
        /// Sets the lists of options from the LanguageOptionalList as it will go through the Configuration and retrieve the list
        /// </summary>
        /// <param name="configuration">Peripheral device object containing all data</param>
        /// <param name="optionsListName">Name of the specific list comming back</param>
        public void SetOptionsList(Configuration configuration, string optionsListName)
        {
            // The list id must match exactly, and the comparison is case-sensitive. A missing list
            // stops initialization with an exception.
            OptionsList = configuration.OptionsLists.Find(ol => ol.Id.Equals(optionsListName));
            if (OptionsList == null)
                throw new Exception("Missing list with id: " + optionsListName);
            // No filter values are passed, so every option in the list is included.
            FilterOptions();
        }

        /// <summary>
        ///  Sets the options list for the Options Control to contain.
        /// </summary>
        /// <param name="values">Integer values which the KVP will be created on</param>
        public void FilterOptions(params int[] values)
        {
            // Replacing Options does not recheck the current Value. A value that drops out shows
            // as empty ListText and a KeyIndex of -1.
            Options = OptionsList.ToDictionary(values);
        }

        /// <summary>
        /// Sets the initial default value for the OptionsControl
        /// </summary>
        public override void SetDefaultValue()
        {
            // Uses the first key in enumeration order. Empty Options makes First throw
            // InvalidOperationException.
            SetValue(Options.Keys.First());
        }
    }
}
