/*
 * Holds an outgoing USB frame as a raw byte array: the command byte first, then any payload copied
 * in order, with no length or checksum added.
 */
using System;
using Newtonsoft.Json;

namespace AlvoRia.Services.ComInterfaces
{
    /// <summary>
    /// One message to be transmitted
    /// </summary>
    public class USBProtocolMessage
    {
        public byte[] Data { get; set; }

        // For reflection
        public USBProtocolMessage(byte cmd)
        {
            Data = new byte[]{ cmd };
        }

        public USBProtocolMessage(byte cmd, byte[] data)
        {
            Data = new byte[data.Length + 1];
            Data[0] = cmd;
            Array.Copy(data, 0, Data, 1, data.Length);
        }
    }
}
