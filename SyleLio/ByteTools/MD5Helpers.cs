/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the digest as 32 lowercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.ByteTools
{
    public static class MD5Helpers
    {
        public static string GetMD5Hash(string input)
        {
            byte[] data;
            using (MD5 md5Hash = MD5.Create())
                data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes every byte as exactly two digits, so 0x0A becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }
    }
}
