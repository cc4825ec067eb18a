/*
 * Computes lower-case hex MD5 hashes of UTF-8 text and recognises one fixed hash value regardless
 * of letter case.
 */
using System;
using System.Text;

namespace Alnotor.Utils
{
    public static class MD5
    {
        private const string EmptyStringHash = "d41d8cd98f00b204e9800998ecf8427e";

        /// <summary>MD5 of the UTF-8 text as lower-case hex.</summary>
        public static string GetHash(string text)
        {
            // Null text is hashed as the empty string.
            var hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public static bool IsMD5FromEmptyString(string hash)
        {
            // The comparison ignores case so upper-case stored hashes match; null gives false.
            return string.Equals(hash, EmptyStringHash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
