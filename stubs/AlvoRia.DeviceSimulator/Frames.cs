// Device stand-in: the frame rules of the fire/alarm devices (serial protocol frames, bootloader
// frames, BLE manufacturer data), re-implemented here because no real device can be had here and
// this project must not reference the app (AlvoRia) that sits on top of it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRia.DeviceSimulator
{
    /// <summary>
    /// Serial protocol frame: command, a length byte only for commands of 0x80 or above, the data,
    /// then a checksum (XOR of all bytes seeded with 0xFF). Commands below 0x80 carry exactly two
    /// data bytes.
    /// </summary>
    public static class SlFrame
    {
        public static byte[] Build(byte cmd, params byte[] data)
        {
            data ??= new byte[0];
            var frame = new List<byte> { cmd };
            if (cmd < 0x80)
            {
                frame.Add(data.Length > 0 ? data[0] : (byte)0);
                frame.Add(data.Length > 1 ? data[1] : (byte)0);
            }
            else
            {
                frame.Add((byte)data.Length);
                frame.AddRange(data);
            }
            frame.Add(CheckSum(frame));
            return frame.ToArray();
        }

        public static byte CheckSum(IEnumerable<byte> bytes)
        {
            byte x = 0xFF;
            foreach (var b in bytes)
            {
                x ^= b;
            }
            return x;
        }

        /// <summary>
        /// Gathers bytes into frames across chunks. A frame with a wrong checksum is dropped and
        /// the next byte starts a new frame.
        /// </summary>
        public class Decoder
        {
            private readonly List<byte> buffer = new List<byte>();

            public void Reset() => buffer.Clear();

            /// <summary>Returns the complete frames as (command, data) pairs.</summary>
            public List<(byte Cmd, byte[] Data)> Add(IEnumerable<byte> bytes)
            {
                var frames = new List<(byte, byte[])>();
                foreach (var b in bytes)
                {
                    buffer.Add(b);
                    int total = buffer[0] < 0x80 ? 4 : buffer.Count >= 2 ? buffer[1] + 3 : int.MaxValue;
                    if (buffer.Count < total)
                    {
                        continue;
                    }
                    if (CheckSum(buffer.Take(total - 1)) == buffer[total - 1])
                    {
                        int start = buffer[0] < 0x80 ? 1 : 2;
                        frames.Add((buffer[0], buffer.Skip(start).Take(total - 1 - start).ToArray()));
                    }
                    buffer.Clear();
                }
                return frames;
            }
        }
    }

    /// <summary>
    /// Bootloader frame: 2-byte big-endian length of the whole frame, command, data, then a 2-byte
    /// big-endian CRC-16-CCITT (0x1021, start 0xFFFF) over everything before it.
    /// </summary>
    public static class BootloaderFrame
    {
        public static byte[] Build(byte cmd, params byte[] data)
        {
            var frame = new List<byte>();
            int len = data.Length + 4 + 1;
            frame.Add((byte)(len >> 8));
            frame.Add((byte)len);
            frame.Add(cmd);
            frame.AddRange(data);
            var crc = Crc(frame);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            return frame.ToArray();
        }

        public static ushort Crc(IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Gathers bytes until the length in the first two bytes is reached. Returns the frame
        /// without its length and CRC, or null while incomplete; a frame with a wrong CRC comes
        /// back with CrcOk false.
        /// </summary>
        public class Decoder
        {
            private readonly List<byte> buffer = new List<byte>();

            public void Reset() => buffer.Clear();

            public List<(byte Cmd, byte[] Data, bool CrcOk)> Add(IEnumerable<byte> bytes)
            {
                var frames = new List<(byte, byte[], bool)>();
                foreach (var b in bytes)
                {
                    buffer.Add(b);
                    if (buffer.Count < 2)
                    {
                        continue;
                    }
                    int len = buffer[0] << 8 | buffer[1];
                    if (len < 5)
                    {
                        buffer.Clear();
                        continue;
                    }
                    if (buffer.Count < len)
                    {
                        continue;
                    }
                    bool ok = Crc(buffer.Take(len - 2)) == (buffer[len - 2] << 8 | buffer[len - 1]);
                    frames.Add((buffer[2], buffer.Skip(3).Take(len - 5).ToArray(), ok));
                    buffer.Clear();
                }
                return frames;
            }
        }
    }

    /// <summary>
    /// Manufacturer data as the app's parser reads it. V1 (7 bytes): id, fw major, fw minor,
    /// serial (3 bytes, one digit per nibble), hw. V2 (9 bytes): vendor id (big-endian), then as
    /// V1. V3 (13 bytes): vendor id, 0xFF, 0x03, 0x00, id, fw major, fw minor, serial (3), hw,
    /// flags (bit 0: BLE bootloader supported, bit 1: in bootloader).
    /// </summary>
    public static class ManufacturerDataLayout
    {
        public static byte[] Build(int layout, int vendorId, int productId, Version firmware, int hardware, string serial, bool bleBootloader, bool inBootloader)
        {
            var common = new List<byte> { (byte)productId, (byte)firmware.Major, (byte)Math.Max(firmware.Minor, 0) };
            common.AddRange(SerialBytes(serial));
            switch (layout)
            {
                case 1:
                    common.Add((byte)hardware);
                    return common.ToArray();
                case 2:
                    common.Insert(0, (byte)vendorId);
                    common.Insert(0, (byte)(vendorId >> 8));
                    common.Add((byte)hardware);
                    return common.ToArray();
                default:
                    var v3 = new List<byte> { (byte)(vendorId >> 8), (byte)vendorId, 0xFF, 0x03, 0x00 };
                    v3.AddRange(common);
                    v3.Add((byte)hardware);
                    v3.Add((byte)((bleBootloader ? 1 : 0) | (inBootloader ? 2 : 0)));
                    return v3.ToArray();
            }
        }

        /// <summary>"240001" becomes 0x24 0x00 0x01; each character is one nibble (character - '0').</summary>
        public static byte[] SerialBytes(string serial)
        {
            var digits = (serial ?? "").PadLeft(6, '0');
            digits = digits.Substring(digits.Length - 6);
            var bytes = new byte[3];
            for (int i = 0; i < 3; i++)
            {
                bytes[i] = (byte)(((digits[2 * i] - '0') & 0x0F) << 4 | ((digits[2 * i + 1] - '0') & 0x0F));
            }
            return bytes;
        }

        /// <summary>Puts the firmware version (major, minor) where Build puts it.</summary>
        public static byte[] WithFirmware(byte[] raw, Version firmware)
        {
            var copy = (byte[])raw.Clone();
            int at = copy.Length == 7 ? 1 : copy.Length >= 13 && copy[2] == 0xFF && copy[3] == 3 ? 6 : 3;
            copy[at] = (byte)firmware.Major;
            copy[at + 1] = (byte)Math.Max(firmware.Minor, 0);
            return copy;
        }

        /// <summary>Sets or clears the in-bootloader flag of V3 data; other layouts come back unchanged.</summary>
        public static byte[] WithBootloaderFlag(byte[] raw, bool inBootloader)
        {
            var copy = (byte[])raw.Clone();
            if (copy.Length >= 13 && copy[2] == 0xFF && copy[3] == 3)
            {
                copy[12] = (byte)(inBootloader ? copy[12] | 2 : copy[12] & ~2);
            }
            return copy;
        }
    }

    /// <summary>
    /// The BLE UART services the devices offer. Tx is the characteristic the app writes to, Rx the
    /// one it subscribes to for notifications (the app's naming, seen from the phone).
    /// </summary>
    public class BleService
    {
        public string Name { get; }
        public Guid Service { get; }
        public Guid Tx { get; }
        public Guid Rx { get; }

        public BleService(string name, string service, string tx, string rx)
        {
            Name = name;
            Service = Guid.Parse(service);
            Tx = Guid.Parse(tx);
            Rx = Guid.Parse(rx);
        }

        /// <summary>Nordic UART Service; the app picks it for vendor id 59910 without looking at the advertised UUIDs.</summary>
        public static readonly BleService Nus = new BleService("NUS",
            "6e400001-b5a3-f393-e0a9-e50e24dcca9e", "6e400002-b5a3-f393-e0a9-e50e24dcca9e", "6e400003-b5a3-f393-e0a9-e50e24dcca9e");

        /// <summary>
        /// The older service, recognised by its advertised complete 128-bit UUID. Its UUIDs are
        /// nowhere in the app's files, so these are made up here; the app's BleConstants must use
        /// the same ones.
        /// </summary>
        public static readonly BleService ValviMexV1 = new BleService("ValviMexV1",
            "9d2a0001-7b3c-4e59-a1f0-5c6d7e8f9a0b", "9d2a0002-7b3c-4e59-a1f0-5c6d7e8f9a0b", "9d2a0003-7b3c-4e59-a1f0-5c6d7e8f9a0b");

        /// <summary>The UUID as it travels in an advertisement: 16 bytes, least significant first.</summary>
        public static byte[] AdvertBytes(Guid uuid)
        {
            var hex = uuid.ToString("N");
            return Enumerable.Range(0, 16).Select(i => Convert.ToByte(hex.Substring(30 - 2 * i, 2), 16)).ToArray();
        }
    }
}
