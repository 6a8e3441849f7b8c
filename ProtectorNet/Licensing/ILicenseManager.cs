/*
 * Updates a tenant's license from challenge responses and add-on keys, and generates the challenge
 * keys that lead to those responses. A camera challenge also includes the recording-server and
 * camera counts. Updates return the resulting license info.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing;

public interface ILicenseManager
{
    /// <summary>
    /// Tells whether this manager allows license updates.
    /// </summary>
    bool CanUpdateLicense { get; }
    Task<ILicenseInfo> UpdateLicense(Guid tenantId, Customer customer, string challengeReponse);
    Task<string> GenerateChallengeKey(Guid tenantId, Customer customer);
    Task<string> GenerateCameraChallengeKey(Guid tenantId, Customer customer, int recordingServerCount, int cameraCount);
    Task<ILicenseInfo> UpdateAddonLicense(Guid tenantId, Customer customer, string addonKey);
    Task<Cameras.ICameraLicenseInfo> UpdateCameraLicense(Guid tenantId, Customer customer, string responseKey);
    Task<LicenseIdentifiers> GenerateIdentifiers();

}
