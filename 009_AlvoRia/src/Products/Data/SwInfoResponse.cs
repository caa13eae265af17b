/*
 * Reads a software version in one of two layouts, chosen by data bytes 0 and 1.
 */
using System;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class SwInfoResponse : SerialDataCommandResponse
    {
        public SwInfoResponse() { }
        public SwInfoResponse(SlProtocolMessage message)
        {
            // message.Data[2] may be major or soft type.
            // checking message.Data[0] and message_Data[1] as well for 
            // better detecting the format.
            if (message.Data[0] < 128)
            {
                // When the first byte is below 128, the version is major.minor from bytes 1 and 2:
                // bytes 5,2,7 give 2.7, and SoftwareType stays Beta.
                SetValue(major: message.Data[1], minor: message.Data[2]);
            }
            else if (message.Data[1] == 4)
            {
                // Otherwise, when byte 1 equals 4, byte 2 is the software type and bytes 3 to 5
                // give major.minor.build. Any other layout leaves SwVersion null.
                SetValue((SoftwareTypes)message.Data[2],
                         major: message.Data[3], minor: message.Data[4], build: message.Data[5]);
            }
        }

        public enum SoftwareTypes { Beta = 0x00, Release = 0x01, Demo = 0x02, Custom = 0x03 }

        public Version SwVersion { get; set; }

        public SoftwareTypes SoftwareType { get; set; }

        private void SetValue(byte major, byte minor)
        {
            SwVersion = new Version(major, minor);
        }

        private void SetValue(SoftwareTypes softwareType, byte major, byte minor, byte build)
        {
            SwVersion = new Version(major, minor, build);
            SoftwareType = softwareType;
        }
    }
}
