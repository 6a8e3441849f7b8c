/*
 * The tenant's database as the DW Spectrum actions ask for it: the context the locator makes for the tenant.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.MultiTenant.Database;

public static class TenantDatabaseLocatorExtensions
{
    public static Task<MainDatabaseContext?> GetOrCreateTenantDatabaseAsync(this ITenantDatabaseLocator locator, Guid tenantId)
        => locator.LocateDatabase(tenantId);
}
