/*
 * Handles license changes on a deployed server: it issues challenge keys, creates the hashed date
 * identifiers for a new install, and stores response and add-on keys on the customer record. Each
 * incoming key has its dashes stripped and is uppercased, and it must then be 25 characters long.
 * After a key is stored, the license is recomputed through ILicenseDirector.GetLicense so the
 * caller gets the new state. Add-on keys live in ADKey as one encrypted, comma-separated list, and
 * adding a key replaces any stored key of the same type.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Deployed;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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

        public DeployedLicenseManager(ILicenseDirector licenseDirector, IServiceScopeFactory serviceScopeFactory,
            ITimeProvider timeProvider, LicenseKeyGenerator keyGenerator, LicenseAddonKeyParser addonKeyparser)
        {
            _timeProvider = timeProvider;
            _serviceScopeFactory = serviceScopeFactory;
            _licenseDirector = licenseDirector;
            _keyGenerator = keyGenerator;
            _addonKeyParser = addonKeyparser;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Deployed installs always accept new keys.
        /// </summary>
        public bool CanUpdateLicense => true;

        /// <summary>
        /// AccountNumber must convert to a uint; text that is not a number, or a negative value,
        /// makes Convert throw.
        /// </summary>
        public Task<string> GenerateChallengeKey(Guid tenantId, Db.Customer customer) =>
            Task.FromResult(_keyGenerator.GenerateRequestKey(Convert.ToUInt32(customer.AccountNumber)));

        public Task<LicenseIdentifiers> GenerateIdentifiers()
        {
            // Hashes today's date as yyMMdd and today plus one year; ValidateInstallDate and
            // ValidateTrialDate recompute these same hashes from OriginalLicenseStartDate.
            var installDate = CalculateHash(_timeProvider.UtcNow().Date.ToString("yyMMdd"));
            var trialExpiryDate = CalculateHash(_timeProvider.UtcNow().Date.AddYears(1).ToString("yyMMdd"));
            var originalLicenseStartDate = CalculateHash(_timeProvider.UtcNow().Date.ToString("yyMMdd"));

            return Task.FromResult(new LicenseIdentifiers(installDate, trialExpiryDate, originalLicenseStartDate));
        }

        public async Task<ILicenseInfo> UpdateLicense(Guid tenantId, Db.Customer customer, string challengeReponse)
        {
            // Dashes are removed, so a key typed as five groups of five characters becomes the 25
            // characters checked below.
            var cleanedKey = challengeReponse?.Replace("-", "", StringComparison.CurrentCultureIgnoreCase).ToUpper();
            if (string.IsNullOrEmpty(cleanedKey) || cleanedKey.Length != 25)
                throw new InvalidOperationException("Invalid Response Key Specified");

            try
            {
                // The parse serves as the check: if it throws, SKey is not changed, and the
                // director parses the stored key again on its own.
                var lic = _keyGenerator.ParseResponseKey(cleanedKey, Convert.ToInt64(customer.AccountNumber));
                customer.SKey = Encoding.ASCII.GetBytes(cleanedKey);
                return await _licenseDirector.GetLicense(tenantId, customer, true);
            }
            catch
            {
                // Every failure in the try block is reported with the same message.
                throw new InvalidOperationException("Invalid Response Key Specified");
            }
        }

        public async Task<ILicenseInfo> UpdateAddonLicense(Guid tenantId, Db.Customer customer, string addonKey)
        {
            var cleanedKey = addonKey?.Replace("-", "", StringComparison.CurrentCultureIgnoreCase).ToUpper();
            if (string.IsNullOrEmpty(cleanedKey) || cleanedKey.Length != 25)
                throw new InvalidOperationException("Invalid Addon Key Specified");

            // Unlike the response key, a parse failure here propagates as the parser throws it.
            var key = _addonKeyParser.ParseKey(cleanedKey, Convert.ToInt32(customer.AccountNumber));
            // Only an expiry before today's date is rejected; a key expiring earlier today is
            // still stored, but GetAddons drops it because its expiry is already past.
            if (key.ExpiryDate.HasValue && key.ExpiryDate.Value < _timeProvider.UtcNow().Date)
                throw new InvalidOperationException("Addon Key Has Expired");

            var addonKeys = new List<string>();
            if (customer.ADKey?.Length > 0)
                addonKeys = RijndaelEncrypter.Decrypt(customer.ADKey).Split(",").ToList();

            // Iterates over a copy so that matching keys can be removed from addonKeys; a stored
            // key that no longer parses makes this method throw.
            foreach (var existingKey in addonKeys.ToList())
            {
                var details = _addonKeyParser.ParseKey(existingKey, Convert.ToInt32(customer.AccountNumber));
                if (details.Type == key.Type)
                    addonKeys.Remove(existingKey);
            }

            addonKeys.Add(cleanedKey);
            // The whole list is re-encrypted into the comma format that GetAddons splits on.
            customer.ADKey = RijndaelEncrypter.Encrypt(string.Join(",", addonKeys));
            return await _licenseDirector.GetLicense(tenantId, customer, true);
        }

        /// <summary>
        /// Same hashing as DeployedLicenseDirector.CalculateHash, so the identifiers made here
        /// match its checks.
        /// </summary>
        private byte[] CalculateHash(string val)
        {
            using (SHA1 sha = SHA1.Create())
            {
                var calculatedHash = sha.ComputeHash(Encoding.UTF7.GetBytes(val));
                return calculatedHash;
            }
        }
    }
}
