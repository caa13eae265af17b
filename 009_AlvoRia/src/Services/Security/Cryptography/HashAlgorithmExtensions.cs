/*
 * Computes a hash of a string's UTF-8 bytes and writes it as lowercase hexadecimal; VerifyHash
 * recomputes that string and compares it with a given one.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AlvoRia.Services.Security.Cryptography
{
    public static class HashAlgorithmExtensions
    {
        public static string GetHashString(this HashAlgorithm hashAlgorithm, string input)
        {
            byte[] data = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input));

            var sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // The "x2" format gives two lowercase hex digits per byte, so a 32-byte SHA-256
                // digest becomes a 64-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }

        public static bool VerifyHash(this HashAlgorithm hashAlgorithm, string input, string hash)
        {
            string hashOfInput = GetHashString(hashAlgorithm, input);

            // Case is ignored, so an uppercase hex string of the same digest still matches.
            return StringComparer.OrdinalIgnoreCase.Compare(hashOfInput, hash) == 0;
        }
    }
}
