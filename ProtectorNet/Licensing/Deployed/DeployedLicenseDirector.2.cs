/*
 * Works out a customer's license state from the keys stored on the customer record: trial,
 * licensed, grace or expired. With no stored response key it checks the hashed install and trial
 * dates and grants a trial counted from the original start date. With a key and a numeric account
 * number it parses the key through LicenseKeyGenerator, retrying with the older parameters, and
 * loads add-ons through LicenseAddonKeyParser. When neither path gives an unexpired license, a
 * grace period counted from LUL is tried before falling back to an expired result.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract;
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
    public class DeployedLicenseDirector : ILicenseDirector
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly LicenseAddonKeyParser _addonKeyParser;
        private readonly LicenseKeyGenerator _licenseKeyGenerator;

        public DeployedLicenseDirector(ITimeProvider timeProvider, IVendorFeatures vendorFeatures, LicenseAddonKeyParser addonKeyParser, LicenseKeyGenerator licenseKeyGenerator)
        {
            _timeProvider = timeProvider;
            _vendorFeatures = vendorFeatures;
            _addonKeyParser = addonKeyParser;
            _licenseKeyGenerator = licenseKeyGenerator;
        }

        public async Task<ILicenseInfo> GetLicense(Guid tenantId, Db.Customer customer, bool skipCache = false)
        {
            // Account number stays null when AccountNumber is not a whole number; a null account
            // skips the licensed branch and is passed into the result as is.
            long? accountNumber = null;
            if (long.TryParse(customer.AccountNumber, out long _account))
                accountNumber = _account;
            // expiry starts at the current time and is what the final expired result carries if no
            // branch replaces it.
            var expiry = _timeProvider.UtcNow();
            // Defaults used by trial results, and by grace results when there is no parsed key:
            // the Master package with only Status_Indicator as a feature.
            FeatureSelection package = FeatureSelection.Master;
            List<FeatureSelection> features = new List<FeatureSelection>() { FeatureSelection.Status_Indicator };
            var addons = new List<AddonLicenseKey>();
            try
            {
                // A missing or empty response key means the installation is on its trial.
                if (customer.SKey == null || customer.SKey.Length == 0)
                {
                    // Trial end is TrialPeriod days after OriginalLicenseStartDate; with a 30-day
                    // period the trial ends 30 days after the start.
                    expiry = customer.OriginalLicenseStartDate.AddDays(_vendorFeatures.TrialPeriod);
                    // A start date that does not match its stored hashes gives Expired without a
                    // date, so Expired stamps the current time.
                    if (!ValidateInstallDate(customer) || !ValidateTrialDate(customer))
                        return DeployedLicenseInfo.Expired(features, accountNumber);
                    // Compared against today's date at midnight; a trial that is over falls
                    // through to the grace check.
                    if (expiry > _timeProvider.UtcNow().Date)
                        return DeployedLicenseInfo.Create(accountNumber, LicenseStatus.Trial, package,features, addons, expiry);
                }
                else if (accountNumber.HasValue)
                {
                    LicenseKeyResponse license;
                    // A key that fails with the current parameters is parsed again with the older
                    // ones; a failure there reaches the outer catch and produces Expired.
                    try
                    {
                        license = _licenseKeyGenerator.ParseResponseKey(Encoding.ASCII.GetString(customer.SKey), accountNumber.Value);
                    }
                    catch (Exception)
                    {
                        license = _licenseKeyGenerator.ParseResponseKey(Encoding.ASCII.GetString(customer.SKey), accountNumber.Value, true);
                    }

                    if (license != null)
                    {
                        // ValidFor 255 means no end date; any other value counts months from
                        // StartDate, so 12 gives the same day one year later.
                        if (license.ValidFor == 255)
                            expiry = DateTime.MaxValue;
                        else
                            expiry = license.StartDate.AddMonths(license.ValidFor);
                        package = license.Package;
                        features = license.Features;
                        // Add-ons are loaded before the expiry check so that a lapsed key still
                        // passes them on to a grace result.
                        addons = GetAddons(customer, accountNumber.Value);
                        if (expiry > _timeProvider.UtcNow().Date)
                            return DeployedLicenseInfo.Create(accountNumber.Value, LicenseStatus.Licensed, package,features, addons,expiry);
                    }
                }

                // With no LUL the grace window starts now, and that time is written onto the
                // passed customer object.
                if (!customer.LUL.HasValue)
                    customer.LUL = _timeProvider.UtcNow();
                // Grace lasts LicenseGracePeriod days from LUL and keeps the package, features and
                // add-ons from a lapsed key, or the defaults when there was none.
                var graceValidity = customer.LUL.Value.AddDays(_vendorFeatures.LicenseGracePeriod);
                if (graceValidity > _timeProvider.UtcNow().Date)
                    return DeployedLicenseInfo.Create(accountNumber, LicenseStatus.Grace, package,features, addons,graceValidity);
            }
            catch (Exception)
            {
            }
            // Reached after an exception or lapsed grace; carries the trial end, the key's end, or
            // the current time, whichever was set last.
            return DeployedLicenseInfo.Expired(features, accountNumber, expiry);
        }

        /// <summary>
        /// Decrypts ADKey into a comma-separated list and keeps each add-on that parses and has not
        /// expired; a key that fails to parse is skipped instead of failing the whole license.
        /// </summary>
        private List<AddonLicenseKey> GetAddons(Db.Customer customer, long accountNumber)
        {
            if (string.IsNullOrEmpty(customer.ADKey))
                return new List<AddonLicenseKey>();

            string[] addonKeys = RijndaelEncrypter.Decrypt(customer.ADKey).Split(",");
            List<AddonLicenseKey> addons = new List<AddonLicenseKey>();
            foreach (var item in addonKeys)
            {
                try
                {
                    var addon = _addonKeyParser.ParseKey(item, (int)accountNumber);
                    // An add-on with no expiry date never expires; one whose expiry is at or
                    // before the current time is dropped.
                    if (addon.ExpiryDate != null && addon.ExpiryDate <= _timeProvider.UtcNow())
                        continue;
                    addons.Add(addon);
                }
                catch (Exception)
                {
                }
            }
            return addons;
        }

        /// <summary>
        /// DKey must equal the SHA-1 hash of the start date written as six digits, yyMMdd.
        /// </summary>
        public bool ValidateInstallDate(Db.Customer customer) =>
            CalculateHash(customer.OriginalLicenseStartDate.ToString("yyMMdd")).SequenceEqual(customer.DKey);

        /// <summary>
        /// FKey is checked against the date one year after the start, the same value
        /// DeployedLicenseManager.GenerateIdentifiers hashes for the trial identifier.
        /// </summary>
        public bool ValidateTrialDate(Db.Customer customer) =>
            CalculateHash(customer.OriginalLicenseStartDate.AddYears(1).ToString("yyMMdd")).SequenceEqual(customer.FKey);

        /// <summary>
        /// Returns the 20-byte SHA-1 digest; for digit-only input such as yyMMdd the UTF-7 bytes
        /// equal the ASCII bytes.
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
