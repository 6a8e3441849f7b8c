/*
 * Answers license questions for a tenant asynchronously: a counted value limit, whether a feature
 * is enabled, and the minimum product package.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing;

public interface ILicenseCalculator
{
    Task<int> GetLicenseValue(Guid tenantId, LicenseValueType type);
    Task<bool> CheckLicenseFeature(Guid tenantId, LicenseFeatureType feature);
    Task<FeatureSelection> GetMinimumPackage(Guid tenantId);
}
