using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlvoRia.Services.ComInterfaces
{
    /// <summary>
    /// One message to be transmitted
    /// </summary>
    public class BootloaderProtocolMessage
    {
        /// <summary>
        /// Whole frame bytes, either built for sending or as received.
        /// </summary>
        public byte[] Data { get; set; }

        // For reflection
        public BootloaderProtocolMessage(byte cmd)
        {
            // A bare command gives a 5-byte frame: length 0x00 0x05, the command byte, then a
            // 2-byte CRC.
            ComposeBootloaderDataMessage(new byte[] { cmd });
        }

        // For requests already containing all data
        public BootloaderProtocolMessage(byte[] data)
        {
            // The bytes are kept exactly as given, and one byte is appended: the low byte of the
            // CRC over all of them.
            var frameList = new List<byte>();
            frameList.AddRange(data);
            frameList.Add((byte)CalculateCrc(frameList));
            Data = frameList.ToArray();
        }

        public BootloaderProtocolMessage(byte cmd, byte[] data)
        {
            var cmdWithData = new byte[data.Length + 1];
            cmdWithData[0] = cmd;
            Array.Copy(data, 0, cmdWithData, 1, data.Length);
            ComposeBootloaderDataMessage(cmdWithData);
        }

        /// <summary>
        /// Layout is a 2-byte big-endian length, the payload, then a 2-byte big-endian CRC. The
        /// length counts the whole frame, for example a 3-byte payload gives 7, sent as 0x00 0x07.
        /// </summary>
        private void ComposeBootloaderDataMessage(byte[] d)
        {
            // Append length and crc for bootloader frame (brutto-length)
            var len = d.Length + 4;
            var frameList = new List<byte>();
            frameList.Add((byte)(len >> 8));
            frameList.Add((byte)(len & 0xFF));
            frameList.AddRange(d);
            // The CRC covers the length bytes and the payload but not itself.
            var crc = CalculateCrc(frameList);
            frameList.Add((byte)(crc >> 8));
            frameList.Add((byte)(crc & 0xFF));
            Data = frameList.ToArray();
        }

        /// <summary>
        /// CAlculates a crc. CRC-16-CCITT (0x1021, 0xFFFF)
        /// </summary>
        /// <param name="data">all data to calculate crc for</param>
        /// <returns>crc value</returns>
        private ushort CalculateCrc(IEnumerable<byte> data)
        {
            ushort crcret = 0xFFFF;
            foreach (var it in data)
                crcret = (ushort)((crcret << 8) ^ BootloaderConstants.crcTable[((crcret >> 8) ^ it) & 0xFF]);

            return crcret;
        }
    }
}
