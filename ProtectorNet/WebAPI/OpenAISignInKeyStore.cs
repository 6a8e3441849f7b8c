/*
 * Keeps one signing key per tenant and administrator in a thread-safe in-memory dictionary, so
 * keys are lost when the process restarts. Each key is a new random GUID followed by "--" and the
 * administrator id. Lookups return an empty string when no key exists.
 */
using ProtectorNet.Auth.Abstract;
using System.Collections.Concurrent;

namespace ProtectorNet.WebAPI
{
    public class OpenAISignInKeyStore : IOpenAISignInKeyStore
    {
        private readonly ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();

        public string GetOpenAISigningKey(Guid tenantId, int administratorId)
        {
            // The default GUID string is always 36 characters, so the tenant and administrator
            // parts of the composite key cannot run into each other.
            var key = tenantId.ToString() + administratorId.ToString();
            if (_cache.TryGetValue(key, out var value))
                return value;
            return string.Empty;
        }

        public void TryAddOpenAISigningKey(Guid tenantId, int administratorId)
        {
            var key = tenantId.ToString() + administratorId.ToString();
            var curVal = GetOpenAISigningKey(tenantId, administratorId);
            // TryAdd keeps an entry added by another caller in the meantime. TryUpdate replaces
            // the entry only while it still holds curVal.
            if (curVal == string.Empty)
                _cache.TryAdd(key, Guid.NewGuid().ToString() + "--" + administratorId);
            else
                _cache.TryUpdate(key, Guid.NewGuid().ToString() + "--" + administratorId, curVal);
        }
    }

}
