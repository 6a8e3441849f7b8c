/*
 * Exposes the per-tenant database snapshot, which force reads fresh, skipping the cache.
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
