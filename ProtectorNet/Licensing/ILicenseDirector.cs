/*
 * Gets a tenant's license info, with an option to skip the cache.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Licensing;

public interface ILicenseDirector
{
    Task<ILicenseInfo> GetLicense(Guid tenantId, Customer customer, bool skipCache = false);
}
