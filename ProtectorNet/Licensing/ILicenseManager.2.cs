/*
 * Defines license changes for a tenant. Applying a challenge response or an add-on key returns the
 * updated ILicenseInfo. It also creates challenge keys and identifiers.
 */
using ProtectorNet.Db;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing;

public interface ILicenseManager
{
    bool CanUpdateLicense { get; }

    Task<ILicenseInfo> UpdateLicense(Guid tenantId, Customer customer, string challengeReponse);

    Task<string> GenerateChallengeKey(Guid tenantId, Customer customer);

    /// <summary>
    /// Adds an addon license using an addon key.
    /// </summary>
    Task<ILicenseInfo> UpdateAddonLicense(Guid tenantId, Customer customer, string addonKey);

    Task<LicenseIdentifiers> GenerateIdentifiers();
}
