/*
 * Supplies the licence-management operations for the cloud host, where licences come from the
 * hosting database instead of a key exchange. It reports updates as unavailable and returns empty
 * challenge keys and identifiers. Every update call throws NotImplementedException, and the
 * minimum package is always Obsidian.
 */
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing.Cloud
{
    public class CloudLicenseManager : ILicenseManager
    {
        public CloudLicenseManager()
        {
        }

        /// <summary>
        /// Callers can check this before calling the update methods, which throw.
        /// </summary>
        public bool CanUpdateLicense => false;

        public Task<string> GenerateChallengeKey(Guid tenantId, Customer customer)
        {
            return Task.FromResult(string.Empty);
        }

        public Task<LicenseIdentifiers> GenerateIdentifiers()
        {
            return Task.FromResult(new LicenseIdentifiers(new byte[] { }, new byte[] { }, new byte[] { }));
        }

        public Task<ILicenseInfo> UpdateLicense(Guid tenantId, Customer customer, string challengeReponse)
        {
            throw new NotImplementedException();
        }
        public Task<ILicenseInfo> UpdateAddonLicense(Guid tenantId, Customer customer, string addonKey)
        {
            throw new NotImplementedException();
        }

        public Task<FeatureSelection> GetMinimumPackage(Guid tenantId, Customer customer)
        {
            return Task.FromResult(FeatureSelection.Obsidian);
        }

        public Task<string> GenerateCameraChallengeKey(Guid tenantId, Customer customer, int recordingServerCount, int cameraCount) => throw new NotImplementedException();
        public Task<ICameraLicenseInfo> UpdateCameraLicense(Guid tenantId, Customer customer, string responseKey) => throw new NotImplementedException();
    }
}
