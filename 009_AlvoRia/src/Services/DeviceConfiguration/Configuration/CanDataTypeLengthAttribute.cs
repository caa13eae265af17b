/*
 * Attaches a data length to enum members and reads it back. GetDataLength throws
 * MissingAttributeException naming the enum type when a value has no such attribute.
 */
using System;
using AlvoRia.Extensions;

namespace AlvoRia.Services.DeviceConfiguration.Configuration
{
    public class CanDataTypeLengthAttribute : Attribute
    {
        public int Length { get; set; }

        public CanDataTypeLengthAttribute(int length) 
        {
            Length = length;
        }
    }

    public static class CanDataTypeLengthExtensions
    {
        public static int GetDataLength(this Enum val)
        {
            var attr = val.GetAttribute<CanDataTypeLengthAttribute>()
                       ?? throw new MissingAttributeException<CanDataTypeLengthAttribute>(val.GetType());

            return attr.Length;
        }
    }
}
