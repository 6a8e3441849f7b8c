/*
 * Hashes text by UTF-8 encoding it, computing MD5 and writing each of the 16 bytes as two
 * lowercase hex digits, which gives a 32-character string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.ByteTools
{
    public static class MD5Helpers
    {
        public static string GetMD5Hash(string input)
        {
            // Create MD5 hash provider
            using MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            // Convert byte array to hexadecimal string
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
