/*
 * Applies keys the user enters. It builds challenge keys from the account number and checks
 * response, camera and addon keys. It stores them on the passed Customer, without saving, then
 * asks the licence director to work out the new state. GenerateIdentifiers supplies the date
 * hashes that the director later checks as DKey and FKey.
 */
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Security;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing.Deployed
{
    public class DeployedLicenseManager : ILicenseManager
    {
        private readonly ILicenseDirector _licenseDirector;
        private readonly LicenseKeyGenerator _keyGenerator;
        private readonly LicenseAddonKeyParser _addonKeyParser;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly RecordingKeyGenerator _recordingKeyGenerator;

        public DeployedLicenseManager(
            ILicenseDirector licenseDirector, 
            IServiceScopeFactory serviceScopeFactory, 
            ITimeProvider timeProvider, 
            LicenseKeyGenerator keyGenerator, 
            LicenseAddonKeyParser addonKeyparser,
            RecordingKeyGenerator recordingKeyGenerator
            )
        {
            _timeProvider = timeProvider;
            _serviceScopeFactory = serviceScopeFactory;
            _licenseDirector = licenseDirector;
            _keyGenerator = keyGenerator;
            _addonKeyParser = addonKeyparser;
            _timeProvider = timeProvider;
            _recordingKeyGenerator = recordingKeyGenerator;
        }

        public bool CanUpdateLicense => true;

        public Task<string> GenerateChallengeKey(Guid tenantId, Customer customer)
        {
            // Convert.ToUInt32 throws when the account number is not numeric or is negative.
            return Task.FromResult(_keyGenerator.GenerateRequestKey(Convert.ToUInt32(customer.AccountNumber)));
        }

        public Task<string> GenerateCameraChallengeKey(Guid tenantId, Customer customer, int recordingServerCount, int cameraCount)
        {
            return Task.FromResult(_recordingKeyGenerator.GenerateRequestKey(Convert.ToUInt32(customer.AccountNumber), recordingServerCount, cameraCount));
        }

        /// <summary>
        /// For a customer whose start date is today, the first two hashes match what
        /// ValidateInstallDate and ValidateTrialDate expect. The third is the same value as the
        /// first.
        /// </summary>
        public Task<LicenseIdentifiers> GenerateIdentifiers()
        {
            // Taking Date and the yyMMdd format keeps these hashes equal to the ones
            // DeployedLicenseDirector rebuilds.
            byte[] installDate = CalculateHash(_timeProvider.UtcNow().Date.ToString("yyMMdd"));
            byte[] freeTrialDate = CalculateHash(_timeProvider.UtcNow().Date.AddYears(1).ToString("yyMMdd"));

            return Task.FromResult(new LicenseIdentifiers(installDate, freeTrialDate, CalculateHash(_timeProvider.UtcNow().Date.ToString("yyMMdd"))));
        }

        public async Task<ILicenseInfo> UpdateLicense(Guid tenantId, Customer customer, string challengeReponse)
        {
            // Dashes are dropped and letters upper-cased, so a key typed as five dash-separated
            // groups of five (29 characters) becomes the 25 needed.
            string cleanedKey = challengeReponse?.Replace("-", "", StringComparison.CurrentCultureIgnoreCase).ToUpper();
            if (string.IsNullOrEmpty(cleanedKey) || cleanedKey.Length != 25)
                throw new InvalidOperationException("Invalid Response Key Specified");

            try
            {
                // Parsed only to check the key against the account; a bad key throws before SKey
                // is overwritten.
                LicenseKeyResponse lic = _keyGenerator.ParseResponseKey(cleanedKey, Convert.ToInt64(customer.AccountNumber));
                customer.SKey = Encoding.ASCII.GetBytes(cleanedKey);
                
                // Passing true as the third argument asks for a fresh result; it may still be
                // Expired if the key's term has ended.
                ILicenseInfo license = await _licenseDirector.GetLicense(tenantId, customer, true);
                return license;
            }
            catch
            {
                // Any failure, including a non-numeric account number, comes out as this same
                // exception.
                throw new InvalidOperationException("Invalid Response Key Specified");
            }
        }

        /// <summary>
        /// The camera counterpart of UpdateLicense: it checks the key with RecordingKeyGenerator,
        /// stores it in RKey and returns the camera licence state.
        /// </summary>
        public async Task<Licensing.Cameras.ICameraLicenseInfo> UpdateCameraLicense(Guid tenantId, Customer customer, string responseKey)
        {
            string cleanedKey = responseKey?.Replace("-", "", StringComparison.CurrentCultureIgnoreCase).ToUpper();
            if (string.IsNullOrEmpty(cleanedKey) || cleanedKey.Length != 25)
                throw new InvalidOperationException("Invalid Response Key Specified");

            try
            {
                RecordingKeyResponse lic = _recordingKeyGenerator.ParseResponseKey(cleanedKey, Convert.ToInt64(customer.AccountNumber));
                customer.RKey = Encoding.ASCII.GetBytes(cleanedKey);

                Licensing.Cameras.ICameraLicenseInfo license = await _licenseDirector.GetCameraLicense(tenantId, customer);
                return license;
            }
            catch
            {
                throw new InvalidOperationException("Invalid Response Key Specified");
            }
        }
        /// <summary>
        /// Adds an addon key to the encrypted list in ADKey. Parser errors are not wrapped here,
        /// and an already-stored key that no longer parses aborts the update.
        /// </summary>
        public async Task<ILicenseInfo> UpdateAddonLicense(Guid tenantId, Customer customer, string addonKey)
        {
            string cleanedKey = addonKey?.Replace("-", "", StringComparison.CurrentCultureIgnoreCase).ToUpper();
            if (string.IsNullOrEmpty(cleanedKey) || cleanedKey.Length != 25)
                throw new InvalidOperationException("Invalid Addon Key Specified");

            AddonLicenseKey key = _addonKeyParser.ParseKey(cleanedKey, Convert.ToInt32(customer.AccountNumber));
            // A key with no expiry date is never rejected here.
            if (key.ExpiryDate.HasValue && key.ExpiryDate.Value < _timeProvider.UtcNow().Date)
                throw new InvalidOperationException("Addon Key Has Expired");
            List<string> addonKeys = new();
            if (customer.ADKey?.Length > 0)
                addonKeys = RijndaelEncrypter.Decrypt(customer.ADKey).Split(",").ToList();

            foreach (string existingKey in addonKeys.ToList())
            {
                AddonLicenseKey details = _addonKeyParser.ParseKey(existingKey, Convert.ToInt32(customer.AccountNumber));
                // Removing an equal key before appending keeps one copy and moves it to the end of
                // the list.
                if (existingKey == cleanedKey)
                    addonKeys.Remove(existingKey);
            }


            addonKeys.Add(cleanedKey);
            customer.ADKey = RijndaelEncrypter.Encrypt(string.Join(",", addonKeys));
            ILicenseInfo license = await _licenseDirector.GetLicense(tenantId, customer, true);
            return license;
        }

       

        /// <summary>
        /// Must hash exactly as DeployedLicenseDirector does, or stored identifiers will not match.
        /// </summary>
        private byte[] CalculateHash(string val)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF7.GetBytes(val));
            }
        }
    }
}
