namespace AlvoRia.Services.DeviceConfiguration.Configuration
{
    /// <summary>
    /// CANopen data types of parameters; the number is the type byte sent in the CANopen-style
    /// parameter messages, the attribute the length of the value in bytes.
    /// </summary>
    public enum CANDataType : byte
    {
        [CanDataTypeLength(1)] CO_BOOLEAN = 0x01,
        [CanDataTypeLength(1)] CO_UNSIGNED8 = 0x05,
        [CanDataTypeLength(2)] CO_UNSIGNED16 = 0x06,
        [CanDataTypeLength(4)] CO_UNSIGNED32 = 0x07,
        // A string has no fixed length; its value runs to the end of the message.
        CO_VISIBLE_STRING = 0x09,
    }
}
