/*
 * Turns the manufacturer bytes of a BLE advertisement into ManufacturerData, choosing one of three
 * layouts from the array length and marker bytes. All three parsers take the same steps at
 * different offsets: a firmware version from two bytes, a six-character serial from three bytes
 * and a hardware version from one byte. V2 and V3 add a big-endian vendor id, and V3 adds two flag
 * bits.
 */
using System;
using AlvoRia.Models.BLE;
using System.Text;

namespace AlvoRia.Services.BLE
{
    public class ManufacturerDataParser
    {
        /// <summary>
        /// The checks run in order, so exactly 7 bytes means V1 even when raw[2] is 0xff. A 9-byte
        /// array with raw[2] equal to 0xff enters the proprietary branch and, being shorter than
        /// 13, returns null instead of V2. Any other shape also returns null.
        /// </summary>
        public ManufacturerData Parse(byte[] raw)
        {
            ManufacturerData ret = null;
            if (raw.Length == 7)
            {
                // BLE V1
                ret = ParseV1(raw);
            }
            else if (raw.Length > 4 && raw[2] == 0xff)
            {
                // Proprietary Manufacturer Code        
                if (raw[3] == 3 && raw.Length >= 13)
                {
                    // BLE V3
                    ret = ParseV3(raw);
                }
            }
            else if (raw.Length == 9)
            {
                // BLE V2
                ret = ParseV2(raw);
            }
            return ret;
        }

        public ManufacturerData ParseV1(byte[] raw)
        {
            var ret = new ManufacturerData();

            ret.Id = raw[0];
            var fwArr = new byte[2];
            Array.Copy(raw, 1, fwArr, 0, 2);
            
            // Example: firmware bytes 2, 5 give version 2.0.5, while 2, 12 give 2.12.
            if(fwArr[1] <= 9) {
                ret.Fw = new Version(fwArr[0], 0, fwArr[1]);
            }
            else {
                ret.Fw = new Version(fwArr[0], fwArr[1]);
            }

            var serialArr = new byte[3]; // Only 3 bytes
            var serialArrSplit = new byte[6]; // Only 6 bytes
            var j = 0;
            Array.Copy(raw, 3, serialArr, 0, 3);
            // Each byte becomes two characters, high nibble first, each the digit character for
            // that nibble's value: 0x12 0x34 0x56 becomes "123456".
            foreach (var serialByte in serialArr)
            {
                serialArrSplit[j++] = (byte)(((serialByte & 0xF0) >> 4) + 0x30);
                serialArrSplit[j++] = (byte)((serialByte & 0x0F) + 0x30);
            }
            ret.Serial = Encoding.UTF8.GetString(serialArrSplit, 0, serialArrSplit.Length);

            // An all-zero serial is reported as an empty string.
            if (ret.Serial.Equals("000000"))
            {
                ret.Serial = String.Empty;
            }

            // One byte gives the hardware major version, e.g. 4 becomes 4.0.
            ret.Hw = new Version(raw[6], 0);

            return ret;
        }

        public ManufacturerData ParseV2(byte[] raw)
        {
            // The vendor id is big-endian, so bytes 0x01, 0x2A give 0x012A. The remaining fields
            // follow the V1 layout shifted two bytes later.
            var ret = new ManufacturerData
            {
                VendorId = (ushort) ((((ushort) raw[0]) << 8) | raw[1]), Id = raw[2]
            };

            var fwArr = new byte[2];
            Array.Copy(raw, 3, fwArr, 0, 2);

            if(fwArr[1] <= 9) {
                ret.Fw = new Version(fwArr[0], 0, fwArr[1]);
            }
            else {
                ret.Fw = new Version(fwArr[0], fwArr[1]);
            }

            var serialArr = new byte[3]; // Only 3 bytes
            var serialArrSplit = new byte[6]; // Only 6 bytes
            var j = 0;
            Array.Copy(raw, 5, serialArr, 0, 3);
            foreach (var serialByte in serialArr)
            {
                serialArrSplit[j++] = (byte)(((serialByte & 0xF0) >> 4) + 0x30);
                serialArrSplit[j++] = (byte)((serialByte & 0x0F) + 0x30);
            }
            ret.Serial = Encoding.UTF8.GetString(serialArrSplit, 0, serialArrSplit.Length);

            if (ret.Serial.Equals("000000"))
            {
                ret.Serial = String.Empty;
            }

            ret.Hw = new Version(raw[8], 0);

            return ret;
        }

        public ManufacturerData ParseV3(byte[] raw)
        {
            // Bytes 2 and 3 are the marker and layout number checked in Parse, so the id sits at
            // byte 5.
            var ret = new ManufacturerData
            {
                VendorId = (UInt16) ((((UInt16) raw[0]) << 8) | raw[1]), Id = raw[5]
            };

            // Only the first two of the four bytes are filled and read.
            var fwArr = new byte[4];
            Array.Copy(raw, 6, fwArr, 0, 2);

            if (fwArr[1] <= 9)
            {
                ret.Fw = new Version(fwArr[0], 0, fwArr[1]);
            }
            else
            {
                ret.Fw = new Version(fwArr[0], fwArr[1]);
            }

            var serialArr = new byte[3]; // Only 3 bytes
            var serialArrSplit = new byte[6]; // Only 6 bytes
            var j = 0;
            Array.Copy(raw, 8, serialArr, 0, 3);
            foreach (var serialByte in serialArr)
            {
                serialArrSplit[j++] = (byte) (((serialByte & 0xF0) >> 4) + 0x30);
                serialArrSplit[j++] = (byte) ((serialByte & 0x0F) + 0x30);
            }

            ret.Serial = Encoding.UTF8.GetString(serialArrSplit, 0, serialArrSplit.Length);
            if (ret.Serial.Equals("000000"))
            {
                ret.Serial = String.Empty;
            }

            ret.Hw = new Version(raw[11], 0);
            // Byte 12 carries flags: bit 0 is bootloader support and bit 1 is being in the
            // bootloader, so 0x03 sets both.
            ret.SupportBleBootloader = (raw[12] & 0x1) == 1;
            ret.IsInBootloader = (raw[12] & 0x2) == 2;

            return ret;
        }
    }
}
