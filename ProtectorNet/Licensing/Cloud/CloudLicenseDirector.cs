/*
 * Works out a tenant's licence from a five-minute per-tenant cache, or from the hosting database
 * through Dapper when the cache misses or is skipped. It reads the tenant row, then the deployment
 * for the configured region, then that deployment's hosted devices and locksets, and passes them
 * to CloudLicenseInfo.Create. A missing row or another tier than ProtectorNet gives a NotExisting (expired) licence instead.
 * Every result is written back to the cache.
 */
using Dapper;
using ProtectorNet.CacheTools;
using ProtectorNet.Cloud.Abstract;
using ProtectorNet.Cloud.Abstract.ObsidianModels;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Cameras;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing.Cloud
{
    public class CloudLicenseDirector : ILicenseDirector
    {
        private readonly ITenantCacheClient _tenantCacheClient;
        private readonly CloudOptions _cloudOptions;
        private static readonly string CacheKey = "licensedetails";

        public CloudLicenseDirector(ITenantCacheClient tenantCacheClient, CloudOptions cloudOptions)
        {
            _tenantCacheClient = tenantCacheClient;
            _cloudOptions = cloudOptions;
        }

        /// <summary>
        /// skipCache still reads the cache but ignores any hit, and the fresh result then replaces
        /// it; the customer argument is not used here.
        /// </summary>
        public async ValueTask<ILicenseInfo> GetLicense(Guid tenantId, Customer customer = default, bool skipCache = false)
        {
            ILicenseInfo? license = _tenantCacheClient.Get<ILicenseInfo>(tenantId, CacheKey);

            if (license is not null && !skipCache)
                return license;

            using var dbConnection = new Microsoft.Data.SqlClient.SqlConnection(_cloudOptions.ObsidianConnectionString);

            // The tenant is found by its TenantId column, but the later queries use the tenant
            // row's own Id.
            var tenant = await dbConnection.QueryFirstOrDefaultAsync<Tenant>("SELECT * FROM Tenants WHERE TenantId = @Id", new { Id = tenantId });

            if (tenant is null)
                license = CloudLicenseInfo.NotExisting(LicenseStatus.Expired);
            else
            {
                // A deployment matches when its region's code, or the default region's code if
                // RegionId joins no region, equals the configured region. If the configured code
                // is not in Regions at all, any deployment of the tenant matches.
                var deployment = await dbConnection.QueryFirstOrDefaultAsync<ObsidianHostedDeployment>("SELECT d.* FROM Deployments d LEFT JOIN Regions r ON r.Id = d.RegionId WHERE d.TenantId = @Id AND (NOT EXISTS (SELECT 1 FROM Regions WHERE Code = @Region) OR COALESCE(r.Code, (SELECT Code FROM Regions WHERE IsDefault = 1)) = @Region)", new { Id = tenant.Id, Region = _cloudOptions.Region });
                if (deployment is null)
                    license = CloudLicenseInfo.NotExisting(LicenseStatus.Expired);
                else if (deployment.TierType != LicenseTierType.ProtectorNet)
                    license = CloudLicenseInfo.NotExisting(LicenseStatus.Expired);
                else
                {
                    var hostedDevices = await dbConnection.QueryAsync<HostedDevice>("SELECT * FROM  HostedDevice Where DeploymentId = @Id ", new { Id = deployment.Id });
                    if (hostedDevices != null) deployment.HostedDevices = hostedDevices.AsList();
                    var locksets = await dbConnection.QueryAsync<KabaDevice>("SELECT * FROM KabaConfigs Where DeploymentId = @Id AND Deleted = 0 ", new { Id = deployment.Id });
                    // Only the first non-deleted lockset config's DoorCount is used; with none,
                    // NumberOfLocksets is left as loaded.
                    if (locksets?.Any() ?? false)
                        deployment.NumberOfLocksets = locksets.FirstOrDefault()!.DoorCount;
                    license = CloudLicenseInfo.Create(deployment, tenant);
                }
            }

            // NotExisting results are cached as well, so a new deployment shows only after five
            // minutes or a skipCache call.
            _tenantCacheClient.Set(tenantId, CacheKey, license, DateTime.UtcNow.AddMinutes(5));

            return license;
        }

        public async Task<ICameraLicenseInfo> GetCameraLicense(Guid tenantId, Customer customer)
        {
            long? accountNumber = null;

            if (long.TryParse(customer.AccountNumber, out long _accountNumber))
                accountNumber = _accountNumber;

            // A non-numeric account number gives null, and every tenant gets the same
            // never-expiring trial camera licence of the largest package.
            var result = CloudCameraLicenseInfo.Create(accountNumber, LicenseStatus.Trial, CameraPackage.Enterprise, CameraFeature.None, DateTime.MaxValue);
            return result;
        }
    }
}
