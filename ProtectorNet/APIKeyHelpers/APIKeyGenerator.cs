/*
 * Creates API keys through APIKeyHelper: it makes a random public/private pair with an expiry,
 * derives verifier bytes from both keys, and formats the public key with an id and the expiry. The
 * first overload returns all of this in an APIKeyResult. The extension overload writes the private
 * key, verifier and expiry onto the user and returns only the formatted key.
 */
using ProtectorNet.DateHelpers;
using System.Text;

namespace ProtectorNet.APIKeyHelpers;

public static class APIKeyGenerator
{
    public const int ServiceAPIKeyLength = 12;

    public static APIKeyResult GenerateAPIKey(ITimeProvider timeProvider,int identityId, int keyLength)
    {
        var apiKeyHelper = new APIKeyHelper();
        var keys = apiKeyHelper.GenerateAPIKeys(timeProvider, keyLength);
        var content = apiKeyHelper.GenerateEncryptedContent(keys.PublicKey, keys.PrivateKey);
        return new APIKeyResult()
        {
            KeyFormatted = apiKeyHelper.FormatPublicKey(identityId, keys.PublicKey, keys.Expiry),
            AccountKey = Encoding.ASCII.GetBytes(keys.PrivateKey),
            ValidTo = keys.Expiry,
            VerifierContent = content
        };
    }

    /// <summary>
    /// keyLength reaches GenerateAPIKeys as a number of months until expiry, so the default gives a
    /// twelve-month key.
    /// </summary>
    public static string GenerateAPIKey(this IAPIKeyUser admin, ITimeProvider timeProvider, int keyLength=ServiceAPIKeyLength)
    {
        var apiKeyHelper = new APIKeyHelper();
        var keys = apiKeyHelper.GenerateAPIKeys(timeProvider, keyLength);
        var content = apiKeyHelper.GenerateEncryptedContent(keys.PublicKey, keys.PrivateKey);
        admin.ServiceAccountKey = Encoding.ASCII.GetBytes(keys.PrivateKey);
        admin.ServiceAccountValidTo = keys.Expiry;
        admin.ServiceAccountVerifier = content;
        return apiKeyHelper.FormatPublicKey(admin.Id, keys.PublicKey, keys.Expiry);
    }
}
