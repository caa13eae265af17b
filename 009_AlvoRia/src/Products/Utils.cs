using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlvoRia.Products
{
    public enum Endian
    {
        Little,
        Big
    }

    /// <summary>
    /// Byte and text conversions of the device protocol; multi-byte numbers go most significant
    /// byte first.
    /// </summary>
    public static class Utils
    {
        private static readonly Encoding Latin1 = Encoding.Latin1;

        public static byte[] SplitInt2Bytes(long value, int count)
        {
            var bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--)
            {
                bytes[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return bytes;
        }

        public static ulong MergeBytes2Ulong(IEnumerable<byte> data, int length, int offset)
        {
            return data.Skip(offset).Take(length).Aggregate(0UL, (value, b) => (value << 8) | b);
        }

        public static uint MergeBytes2Uint(IEnumerable<byte> data, int length, int offset)
        {
            return (uint)MergeBytes2Ulong(data, length, offset);
        }

        public static byte[] Utf8Str2Latin1Bytes(string text)
        {
            return Latin1.GetBytes(text ?? "");
        }

        /// <summary>
        /// Text up to the first zero byte.
        /// </summary>
        public static string Latin1Bytes2Utf8String(IEnumerable<byte> data)
        {
            return Latin1.GetString(data.TakeWhile(b => b != 0).ToArray());
        }

        /// <summary>
        /// Two digits a byte, the first in the high nibble; an odd count ends with 0xF.
        /// </summary>
        public static IEnumerable<byte> BcdEncode(string digits)
        {
            for (int i = 0; i < digits.Length; i += 2)
            {
                int high = digits[i] - '0';
                int low = i + 1 < digits.Length ? digits[i + 1] - '0' : 0xF;
                yield return (byte)((high << 4) | low);
            }
        }

        /// <summary>
        /// How many bits it takes to write value in binary.
        /// </summary>
        public static int BitsRequried(int value)
        {
            int bits = 0;
            for (; value > 0; value >>= 1)
            {
                bits++;
            }
            return bits;
        }

        /// <summary>
        /// Inclusive; a null bound does not limit.
        /// </summary>
        public static bool IsBetween(Version value, Version min, Version max)
        {
            return (min == null || value >= min) && (max == null || value <= max);
        }

        public static bool IsBetween(int value, int? min, int? max)
        {
            return (min == null || value >= min) && (max == null || value <= max);
        }
    }
}
