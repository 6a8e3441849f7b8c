/*
 * Encrypts and decrypts stored connection-setting JSON with AES. Each call puts a fresh random IV
 * in front of the ciphertext and Base64-encodes the whole. IsEncrypted treats any non-blank text
 * that does not start with "{" as ciphertext.
 */
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.Lockset.Abstract.Configuration;

public class LocksetConfigJsonCrypto
{
    private readonly string _key;

    /// <summary>
    /// Always keeps exactly 32 characters: a 10-character key gets 22 trailing spaces, and a
    /// 40-character key is cut to its first 32.
    /// </summary>
    public LocksetConfigJsonCrypto(string key)
        => _key = key.PadRight(32)[..32];

    // AES kullanarak encrypt
    public string Encrypt(string configJson)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(_key);
        aes.GenerateIV();
        using var enc  = aes.CreateEncryptor();
        var inputBytes = Encoding.UTF8.GetBytes(configJson);
        var cipherBytes = enc.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        // The layout is a 16-byte IV followed by the ciphertext, and Decrypt splits the buffer on
        // that same order.
        var result = aes.IV.Concat(cipherBytes).ToArray();
        return Convert.ToBase64String(result);
    }

    // AES kullanarak decrypt
    public string Decrypt(string configJson)
    {
        var buffer = Convert.FromBase64String(configJson);
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(_key);
        aes.IV = buffer[..16];
        using var dec   = aes.CreateDecryptor();
        var plainBytes  = dec.TransformFinalBlock(buffer, 16, buffer.Length - 16);
        return Encoding.UTF8.GetString(plainBytes);
    }

    // Veritabanındaki ConfigJson'ın şifreli olup olmadığını kontrol eder
    public bool IsEncrypted(string configJson)
        => !string.IsNullOrWhiteSpace(configJson)
           && !configJson.TrimStart().StartsWith("{");
}
