using ProtectorNet.Security;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Secrets kept in the database (a panel's Wi-Fi passphrase) are stored encrypted with the server key and
    /// decrypted only where they are sent to the panel.
    /// </summary>
    public static class EncryptedStringExtensions
    {
        public static string AsEncrypted(this string text) => RijndaelEncrypter.Encrypt(text ?? string.Empty);

        public static string AsDecrypted(this string cipherText) => RijndaelEncrypter.Decrypt(cipherText);
    }
}
