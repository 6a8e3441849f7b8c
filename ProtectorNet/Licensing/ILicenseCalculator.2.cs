/*
 * Per-tenant queries for a license value by type, a feature check and the minimum package.
 */
namespace ProtectorNet.Licensing;

public interface ILicenseCalculator
{
    Task<int> GetLicenseValue(Guid tenantId, LicenseValueType type);
    Task<bool> CheckLicenseFeature(Guid tenantId, LicenseFeatureType feature);
    Task<FeatureSelection> GetMinimumPackage(Guid tenantId);
}
