/*
 * Gives each tenant its own slice of an in-memory cache by prefixing every key with the tenant id
 * and a double colon. The client builds its own InMemoryCacheManager, stores entries for 20
 * minutes when no lifetime is given, and flushes through prefix removal on the composed keys.
 */
using ProtectorNet.DateHelpers;

namespace ProtectorNet.CacheTools
{
    public class TenantCacheClient : ITenantCacheClient
    {
        private readonly ICacheManager _memoryCache;
        private readonly ITimeProvider _timeProvider;
        private readonly TimeSpan _defaultCacheTime = TimeSpan.FromMinutes(20);

        public TenantCacheClient(
            ITimeProvider timeProvider
        )
        {
            _timeProvider = timeProvider;
            _memoryCache = new InMemoryCacheManager(_timeProvider);
        }

        /// <summary>
        /// Behaves exactly like Set: an existing entry is overwritten and true is returned
        /// regardless.
        /// </summary>
        public bool Add<T>(Guid tenantId, string key, T value)
        {
            _memoryCache.Set(GetTenantKey(tenantId, key), value, _defaultCacheTime);

            return true;
        }

        public T Get<T>(Guid tenantId, string key)
        {
            // If the stored value is of a type other than T, the cast throws InvalidCastException.
            var item = _memoryCache.Get(GetTenantKey(tenantId, key));
            // A miss returns null, which maps to default(T) so value types do not throw.
            return item == null ? default(T) : (T)item;
        }

        public bool TryGet<T>(Guid tenantId, string key, out T value)
        {
            // Returns false for a miss, an expired entry, a stored null or a value of another
            // type.
            if (_memoryCache.Get(GetTenantKey(tenantId, key)) is T item)
            {
                value = item;
                return true;
            }
            value = default;
            return false;
        }

        public T GetOrAdd<T>(Guid tenantId, string key, Func<T> create)
        {
            var item = _memoryCache.Get(GetTenantKey(tenantId, key));
            // A stored null counts as a miss, so create runs again on every call that finds null.
            if (item != null)
            {
                return (T)item;
            }
            var cachedObject = create();
            _memoryCache.Set(GetTenantKey(tenantId, key), cachedObject, _defaultCacheTime);
            return cachedObject;
        }

        public bool Set<T>(Guid tenantId, string key, T value)
        {
            _memoryCache.Set(GetTenantKey(tenantId, key), value, _defaultCacheTime);

            return true;
        }

        public void FlushAll(Guid tenantId)
        {
            // The prefix is the tenant id alone, so every key this tenant stored through
            // GetTenantKey is removed.
            _memoryCache.RemoveStartingWith(tenantId.ToString());
        }

        public void Flush(Guid tenantId, string key)
        {
            // Prefix removal, not exact: flushing key user also removes user2 and users:1 for the
            // same tenant.
            _memoryCache.RemoveStartingWith(GetTenantKey(tenantId, key));
        }

        public bool Set<T>(Guid tenantId, string key, T value, DateTime expiresAt)
        {
            // ToUniversalTime treats an Unspecified DateTime as local; a time already past gives a
            // negative span, so the entry is expired on arrival.
            var timeSpan = expiresAt.ToUniversalTime() - _timeProvider.UtcNow();
            return Set(tenantId, key, value, timeSpan);
        }

        public bool Set<T>(Guid tenantId, string key, T value, TimeSpan expiresIn)
        {
            _memoryCache.Set(GetTenantKey(tenantId, key), value, expiresIn);

            return true;
        }

        public bool Remove(Guid tenantId, string key)
        {
            return _memoryCache.Remove(GetTenantKey(tenantId, key));
        }

        public bool RemoveStartingWith(Guid tenantId, string key) => _memoryCache.RemoveStartingWith(GetTenantKey(tenantId, key));

        public string GetTenantKey(Guid tenantId, string key)
        {
            return $"{tenantId}::{key}";
        }

        public void Dispose()
        {
            _memoryCache.Dispose();
        }
    }
}
