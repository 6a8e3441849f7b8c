/*
 * Hashes administrator passwords for the credential rows. GetSalt gives a new random salt, kept in
 * Credential.Salt beside the hash. Encrypt is the first form, kept in Credential.Password and still
 * checked at sign-in for rows made before PasswordV2; EncryptUpdate is the form kept in
 * Credential.PasswordV2 (PBKDF2, SHA-256). Both are one-way: sign-in hashes the given password
 * again with the stored salt and compares.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.Security
{
    public static class CyvonixSecurityProvider
    {
        private const int Iterations = 100000;

        public static int GetSalt() => RandomNumberGenerator.GetInt32(1, int.MaxValue);

        public static string Encrypt(string password, int salt) =>
            Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt.ToString() + password)));

        public static string EncryptUpdate(string password, int salt) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), BitConverter.GetBytes(salt), Iterations, HashAlgorithmName.SHA256, 32));
    }
}
