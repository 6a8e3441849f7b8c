/*
 * Resolves a tenant id to a nullable database context, optionally running a setup action on it.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.MultiTenant.Database;

public interface ITenantDatabaseLocator
{
    Task<MainDatabaseContext?> LocateDatabase(Guid tenantId);
    Task<MainDatabaseContext?> LocateDatabase(Guid tenantId, Action<MainDatabaseContext> builder);
}
