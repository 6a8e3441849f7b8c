/*
 * Builds, parses and checks API keys. GenerateAPIKeys makes two random base64 strings and a
 * month-based expiry. FormatPublicKey packs an offset id, a length field, the URL-safe public key
 * and the expiry minutes into one string, which IsExpired, ExtractPublicKey and ExtractAdminId
 * take apart by position. CompareEncryptedContent recomputes GenerateEncryptedContent to check
 * stored verifier bytes.
 */
using ProtectorNet.Security;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.APIKeyHelpers;

public struct APIKeys
{
    public string PublicKey;
    public string PrivateKey;
    public DateTime Expiry { get; set; }
}

public class APIKeyHelper
{
    private readonly string ContentString = "This is some text to encrypt to do a simple comparisson of public and private keys {0}";

    public string FormatPublicKey(int adminId, string publicKey, DateTime expiry)
    {
        // The id is subtracted from a fixed constant and padded to ten digits. Its last five
        // digits open the key and its first five close it, so ExtractAdminId rebuilds the number
        // from the tail followed by the head.
        string left = (1768768769 - adminId).ToString().PadLeft(10, '0');
        // For midnight expiries from GenerateAPIKeys this prints a whole number, which IsExpired
        // can parse as an int.
        string right = (expiry - new DateTime(2016, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMinutes.ToString();
        // This field encodes the digit count of right and is space-padded to four characters. For
        // example, seven digits give 6817, and the readers recover the count by subtracting from
        // 6824.
        string reserved = (6824 - right.Length).ToString().PadLeft(4);
        // Base64 '+' and '/' become '-' and '_' here, and ExtractPublicKey reverses the swap.
        string working = publicKey.Replace('+', '-').Replace('/', '_');
        return left.Substring(5, 5) + reserved + working + right + left.Substring(0, 5);
    }

    public bool IsExpired(ITimeProvider timeProvider, string formattedPublicKey)
    {
        var reserved = formattedPublicKey.Substring(5, 4);
        if (int.TryParse(reserved, out int fourResevedChars))
        {
            int reservedValue = 6824 - fourResevedChars;
            // The expiry digits sit just before the five trailing id characters.
            var expiry = formattedPublicKey.Substring(formattedPublicKey.Length - 5 - reservedValue, reservedValue);
            if (int.TryParse(expiry, out int expireInMinutes))
            {
                var dteExpire = new DateTime(2016, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var dteExpiresAt = dteExpire.AddMinutes(expireInMinutes);
                // A key counts as expired from its exact expiry moment, and any unparseable field
                // also yields expired.
                return !(dteExpiresAt > timeProvider.UtcNow());
            }
        }
        return true;
    }

    public string ExtractPublicKey(string formattedPublicKey) 
    {
        var reserved = formattedPublicKey.Substring(5, 4);
        if (int.TryParse(reserved, out int fourResevedChars))
        {
            int reservedValue = 6824 - fourResevedChars;
            // The public key runs from index 9 up to the expiry digits.
            var working = formattedPublicKey.Substring(9, formattedPublicKey.Length - 5 - reservedValue - 9);
            return working.Replace('-', '+').Replace('_', '/');
        }
        else
        {
            return null;
        }
    }

    public int ExtractAdminId(string formattedPublicKey)
    {
        var id = formattedPublicKey.Substring(formattedPublicKey.Length - 5, 5) + formattedPublicKey.Substring(0, 5);
        if (int.TryParse(id, out int nineDigits))
        {
            return 1768768769 - nineDigits;
        }
        return -1;
    }

    public byte[] GenerateEncryptedContent(string publicKey, string privateKey)
    {
        // The last four characters come from the appended salt digits and form the second
        // argument. The rest of the private key, joined with the public key, forms the first.
        var keyToUse = privateKey.Substring(privateKey.Length - 4);
        var privateKeyForVerifier = privateKey.Substring(0, privateKey.Length - 4) + publicKey;
        string content = RijndaelEncrypter.Encrypt(Encoding.ASCII.GetBytes(ContentString), privateKeyForVerifier, keyToUse);
        return Encoding.ASCII.GetBytes(content);
    }

    public bool CompareEncryptedContent(string publicKey, string privateKey, byte[] content)
    {
        var encrypted = GenerateEncryptedContent(publicKey, privateKey);
        // FixedTimeEquals compares every byte instead of stopping at the first difference.
        return CryptographicOperations.FixedTimeEquals(content, encrypted);
    }

    public APIKeys GenerateAPIKeys(ITimeProvider timeProvider, int lengthInMonths)
    {
        using var rng = new RNGCryptoServiceProvider();
        int salt = GenerateSaltForPassword();
        var bytes = new byte[32];
        rng.GetBytes(bytes);
        // The private key is 44 base64 characters followed by the salt's decimal digits.
        string privateKey = Convert.ToBase64String(bytes) + salt.ToString();
        var bytes2 = new byte[32];
        rng.GetBytes(bytes2);
        string publicKey = Convert.ToBase64String(bytes2);
        return new APIKeys()
        {
            PublicKey = publicKey,
            PrivateKey = privateKey,
            Expiry = timeProvider.UtcNow().Date.AddMonths(lengthInMonths)
        };
    }

    /// <summary>
    /// Generates a random salt value from four non-zero random bytes
    /// </summary>
    /// <returns>Random salt</returns>
    private static int GenerateSaltForPassword()
    {
        using var rng = new RNGCryptoServiceProvider();
        byte[] buff = new byte[4];
        rng.GetNonZeroBytes(buff);
        // The bytes are combined in big-endian order, so a first byte of 128 or more gives a
        // negative salt.
        return (buff[0] << 24) + (buff[1] << 16) + (buff[2] << 8) + buff[3];
    }
}
