using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ValviMex.IndexFilePicker.Models.Serializables;
using AlvoRia.Services.DeviceConfiguration.Configuration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// The value is the four-byte id of a sound file, resolved against the configuration's index
    /// file when one is loaded.
    /// </summary>
    public class SoundFileIndexControl : ParameterBaseControl
    {
        private uint _value;

        private string _terms;

        //A value that is 4 bytes long which identifies a sound-file
        public uint Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// Shows "-" whenever no file has been resolved.
        /// </summary>
        public override string EditText => File != null ? File.Name : "-";
        public override string ListText => EditText;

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

        public override string XmlExportValue => Value.ToString();

        public override object JsonExportValue => Value;
        public File File
        { get; private set; }

        //Attempts to set the value of the control based on a given sound file
        public bool SetValue(File file)
        {
            return SetValue(file.UIntValue);
        }

        /// <summary>
        /// Attempts to assign an integer value and then searches for its File associated and sets its value
        /// </summary>
        /// <param name="value">int value that will set the index play file based on a given integer</param>
        /// <returns>true if the value was assigned</returns>
        public bool SetValue(uint value)
        {
            // Without an index file any value is accepted and File stays as it was. Otherwise File
            // is reassigned before the check, so an unknown id keeps the old Value but sets File
            // to null.
            if (Configuration.IdxFile == null ||
                (File = Configuration.IdxFile.FindFile(value)) != null)
            {
                ErrorText = null;
                Value = value;
                return true;
            }

            ErrorText = localizer["CONFIG_SOUND_CONTROL_ERROR"];
            return false;
        }

        //Sets the value of the SoundFileIndexControl based on an object, which is converted into an unsigned integer
        public override bool SetValue(object value)
        {
            // Convert.ToUInt32 throws for negative or non-numeric input.
            uint ivalue = Convert.ToUInt32(value);
            return SetValue(ivalue);
        }

        /// <summary>
        /// Sets the value of the control from the message data in the ValviMex Style
        /// </summary>
        /// <param name="messageData">Data of the parameter message</param>
        /// <returns>true if the retrieval is without any errors</returns>
        public override bool SetValueFromMessageValviMexProStyle(byte[] messageData)
        {
            // Reads four bytes at offset 4.
            return SetValue((Utils.MergeBytes2Uint(messageData, 4, 4)));
        }

        /// <summary>
        /// Sets the value of the control from the message data in the CanOpen Style
        /// </summary>
        /// <param name="messageData">Data of the parameter message</param>
        /// <returns>true if the retrieval is without any errors</returns>
        public override bool SetValueFromMessageCanOpenStyle(byte[] messageData)
        {
            
            return SetValue(Utils.MergeBytes2Uint(messageData, CANDataType.GetDataLength(), 6));
        }

        /// <summary>
        /// Gets the message data bytes for the write parameter message to be sent to the device using ValviMex style
        /// </summary>
        /// <returns>data bytes for the write parameter</returns>
        public override byte[] GetBytesForValviMexProStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 2));
            // ValviMex layout is a two-byte id plus a four-byte value, six bytes in all.
            write.AddRange(Utils.SplitInt2Bytes(Value, 4));
            return write.ToArray();
        }

        /// <summary>
        /// Gets the message data bytes for the write parameter message to be sent to the device using CanOpen style
        /// </summary>
        /// <returns>data bytes for the write parameter</returns>
        public override byte[] GetBytesForCanOpenStyleWriteParameterMessage()
        {
            var write = new List<byte>();
            write.AddRange(Utils.SplitInt2Bytes(ParameterId, 3));
            write.Add((byte)(CANDataType ?? throw new Exception($"Parameter with  parameter ID {ParameterId}, {Name} is missing attribute can-data-type")));
            write.AddRange(Utils.SplitInt2Bytes(Value, CANDataType.GetDataLength()));
            return write.ToArray();
        }

        //sets the default value of the File control using a uint to zero
        public override void SetDefaultValue()
        {
            // Succeeds only when no index file is loaded or the index file has a file with id 0.
            SetValue(0u);
        }
    }
}
