/*
 * Resolves a tenant's licence from a shared central database through Dapper and caches the result
 * per tenant for five minutes. The cache is checked first. On a miss, or when skipCache is set,
 * the method looks up the tenant row and then its deployment, and only a deployment on the System
 * tier produces a full licence; every other outcome gives a Basic licence.
 */
namespace ProtectorNet.Licensing.Cloud;

using System;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.SqlClient;
using ProtectorNet.CacheTools;
using ProtectorNet.Cloud.Abstract.ObsidianModels;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;

public class CloudLicenseDirector : ILicenseDirector
{
    private static readonly string CacheKey = "licensedetails";
    private readonly ITenantCacheClient _tenantCacheClient;
    private readonly CloudOptions _cloudOptions;

    public CloudLicenseDirector(ITenantCacheClient tenantCacheClient, CloudOptions cloudOptions)
    {
        _tenantCacheClient = tenantCacheClient;
        _cloudOptions = cloudOptions;
    }

    public async Task<ILicenseInfo> GetLicense(Guid tenantId, Customer customer, bool skipCache = false)
    {
        var license = _tenantCacheClient.Get<ILicenseInfo>(tenantId, CacheKey);
        // With skipCache set, the cache is still read but a hit is ignored, and the fresh result
        // then overwrites the entry.
        if (license is not null && !skipCache)
        {
            return license;
        }

        using var dbConnection = new SqlConnection(_cloudOptions.ObsidianConnectionString);
        var tenant = await dbConnection.QueryFirstOrDefaultAsync<Tenant>(
            "SELECT * FROM Tenants WHERE TenantId = @Id",
            new { Id = tenantId });

        if (tenant is null)
        {
            license = CloudLicenseInfo.NotExisting(LicenseStatus.Basic);
        }
        else
        {
            // Deployments are matched on the tenant row's Id column, not on the tenantId argument
            // that found the row.
            var deployment = await dbConnection.QueryFirstOrDefaultAsync<ObsidianHostedDeployment>(
                "SELECT * FROM Deployments WHERE TenantId = @Id",
                new { Id = tenant.Id });

            if (deployment is null)
            {
                license = CloudLicenseInfo.NotExisting(LicenseStatus.Basic);
            }
            else
            {
                if (deployment.TierType != LicenseTierType.System)
                {
                    license = CloudLicenseInfo.NotExisting(LicenseStatus.Basic);
                }
                else
                {
                    license = CloudLicenseInfo.Create(deployment, tenant);
                }
            }
        }

        // Basic licences are cached too, so a tenant that gains a System deployment keeps Basic
        // for up to five minutes unless skipCache is passed.
        _tenantCacheClient.Set(tenantId, CacheKey, license, DateTime.UtcNow.AddMinutes(5));
        return license;
    }
}
