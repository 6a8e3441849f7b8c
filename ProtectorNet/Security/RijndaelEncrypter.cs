/*
 * Encrypts the secrets the web server keeps in its tenant databases (a tenant's sign-in settings,
 * password reset codes, TOTP secrets, action plan contents) with AES, the Rijndael cipher with a
 * 128-bit block, in CBC mode with PKCS7 padding. Text is UTF-8 and cipher text Base64. Without a
 * password the key and IV are the server's own fixed ones, so the same text always gives the same
 * cipher text: callers check a code by encrypting it again and comparing. With a password and
 * salt, key and IV are derived from them (PBKDF2, SHA-256).
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.Security
{
    public static class RijndaelEncrypter
    {
        private static readonly byte[] ServerKey = SHA256.HashData(Encoding.UTF8.GetBytes("ProtectorNet.Security.RijndaelEncrypter.Key"));
        private static readonly byte[] ServerIV = MD5.HashData(Encoding.UTF8.GetBytes("ProtectorNet.Security.RijndaelEncrypter.IV"));

        public static string Encrypt(string text) => Encrypt(Encoding.UTF8.GetBytes(text));

        public static string Encrypt(byte[] data) => Convert.ToBase64String(Create(ServerKey, ServerIV).EncryptCbc(data, ServerIV));

        public static string Decrypt(string cipherText) => Encoding.UTF8.GetString(DecryptByteArray(cipherText));

        public static byte[] DecryptByteArray(string cipherText) => Create(ServerKey, ServerIV).DecryptCbc(Convert.FromBase64String(cipherText), ServerIV);

        /// <summary>
        /// Encrypts with a key and IV derived from the password and salt; the same pair decrypts.
        /// </summary>
        public static string Encrypt(byte[] data, string password, string salt)
        {
            var (key, iv) = Derive(password, salt);
            return Convert.ToBase64String(Create(key, iv).EncryptCbc(data, iv));
        }

        public static string Decrypt(string cipherText, string password, string salt)
        {
            var (key, iv) = Derive(password, salt);
            return Encoding.UTF8.GetString(Create(key, iv).DecryptCbc(Convert.FromBase64String(cipherText), iv));
        }

        private static (byte[] Key, byte[] IV) Derive(string password, string salt)
        {
            var bytes = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 48);
            return (bytes[..32], bytes[32..]);
        }

        private static Aes Create(byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }
    }
}
