/*
 * Contract for fetching a tenant's database size snapshot, optionally bypassing the cache.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.DbSizeNotifier
{
    public interface IDbSizeNotifier
    {
        Task<DatabaseInformation> GetDatabaseInfo(Guid tenantId, bool force = false);
    }
}
