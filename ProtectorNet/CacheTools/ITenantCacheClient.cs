/*
 * Contract for a cache split by tenant: every operation takes a tenant id with the key, the Set
 * overloads pick a default, absolute or relative lifetime, and removal works by exact key or by
 * key prefix.
 */
namespace ProtectorNet.CacheTools
{
    public interface ITenantCacheClient
    {
        bool Add<T>(Guid tenantId, string key, T value);

        bool Set<T>(Guid tenantId, string key, T value);

        bool Set<T>(Guid tenantId, string key, T value, DateTime expiresAt);

        bool Set<T>(Guid tenantId, string key, T value, TimeSpan expiresIn);

        T Get<T>(Guid tenantId, string key);

        bool TryGet<T>(Guid tenantId, string key, out T value);

        T GetOrAdd<T>(Guid tenantId, string key, Func<T> create);

        bool Remove(Guid tenantId, string key);

        bool RemoveStartingWith(Guid tenantId, string key);

        void FlushAll(Guid tenantId);

        void Flush(Guid tenantId, string key);
    }
}
