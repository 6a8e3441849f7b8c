/*
 * Works out a tenant's access-control and camera licence from keys stored on the Customer record,
 * and returns trial, full, grace-period or expired info objects. GetLicense and GetCameraLicense
 * follow the same path. With no response key they compare SHA-1 hashes of the install date (DKey)
 * and of the install date plus one year (FKey), then grant a trial. With a key they parse it
 * against the account number and grant full status until the key's end date. Otherwise they fall
 * back to a grace period counted from LUL. Any exception drops through to an Expired result, and
 * RefreshCustomer is the only step here that writes to the database.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Security;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Cameras;

namespace ProtectorNet.Licensing.Deployed
{
    public class DeployedLicenseDirector : ILicenseDirector
    {
        private readonly LicenseAddonKeyParser _addonKeyParser;
        private readonly LicenseKeyGenerator _licenseKeyGenerator;
        private readonly RecordingKeyGenerator _recordingKeyGenerator;
        /// <summary>
        /// Used only in the trial path, where GetFKey offers a second accepted FKey value for the
        /// stored start date.
        /// </summary>
        private readonly RequestLic _PNETlicenseKeyGenerator;
        private readonly ITimeProvider _timeProvider;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;

        public DeployedLicenseDirector(
            ITimeProvider timeProvider, 
            IVendorFeatures vendorFeatures, 
            LicenseAddonKeyParser addonKeyParser, 
            LicenseKeyGenerator licenseKeyGenerator,
            RecordingKeyGenerator recordingKeyGenerator,
            RequestLic _requestLic,
            ITenantDatabaseLocator tenantDatabaseLocator
        )
        {
            _timeProvider = timeProvider;
            _vendorFeatures = vendorFeatures;
            _addonKeyParser = addonKeyParser;
            _licenseKeyGenerator = licenseKeyGenerator;
            _recordingKeyGenerator = recordingKeyGenerator;
            _PNETlicenseKeyGenerator = _requestLic;
            _tenantDatabaseLocator = tenantDatabaseLocator;
        }

        public async ValueTask<ILicenseInfo> GetLicense(Guid tenantId, Customer customer, bool skipCache = false)
        {
            // Stays null when AccountNumber is not numeric; then a customer with an SKey skips the
            // key branch and goes straight to the grace check.
            long? accountNumber = default;
            if (long.TryParse(customer.AccountNumber, out long _account))
                accountNumber = _account;

            // Starts at now, so a failure before any date is worked out reports the licence as
            // expired as of now.
            DateTime expiry = _timeProvider.UtcNow();
            FeatureSelection package = FeatureSelection.NoFeatures;
            // MultiCardFormat is the default feature, so trial and expired results still carry it;
            // CardFormatsSupported depends on it.
            List<FeatureSelection> features = new() { FeatureSelection.MultiCardFormat };
            List<AddonLicenseKey> addons = new();
            try
            {
                // A missing or empty SKey means no response key has been applied, so the trial
                // rules decide.
                if (customer.SKey == null || customer.SKey.Length == 0)
                {
                    // The trial ends TrialPeriod days after the install date; with a 30-day
                    // period, a start on the 1st gives an expiry on the 31st.
                    expiry = customer.OriginalLicenseStartDate.AddDays(_vendorFeatures.TrialPeriod);
                    // DKey must match the hash of the stored start date; on a mismatch the result
                    // is Expired with no expiry date.
                    if (!ValidateInstallDate(customer))
                        return DeployedLicenseInfo.Expired(features, accountNumber, null);
                    // When FKey no longer matches the start date plus one year, the trial
                    // continues only if FKey equals RequestLic's value for that start date;
                    // RefreshCustomer then restarts the trial from now and the expiry is
                    // recomputed from the new date.
                    if (!ValidateTrialDate(customer))
                    {
                        if (!_PNETlicenseKeyGenerator.GetFKey(customer.OriginalLicenseStartDate).SequenceEqual(customer.FKey))
                            return DeployedLicenseInfo.Expired(features, accountNumber, null);
                        customer = await RefreshCustomer(tenantId);
                        expiry = customer.OriginalLicenseStartDate.AddDays(_vendorFeatures.TrialPeriod);
                    }

                    // The comparison uses today's midnight, so an expiry falling later today still
                    // counts as a running trial; an ended trial falls through to the grace check.
                    if (expiry > _timeProvider.UtcNow().Date)
                        return DeployedLicenseInfo.Create(accountNumber, LicenseStatus.Trial, package, features, addons, expiry);
                }
                else if (accountNumber.HasValue)
                {
                    LicenseKeyResponse license;
                    // The first parse uses the default mode; if it throws, a second parse with the
                    // extra flag set is tried, and if that also throws the outer catch returns
                    // Expired.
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
                        // A ValidFor of 255 means no end date; otherwise it counts months from
                        // StartDate, so a start on the 15th with ValidFor 12 ends on the 15th
                        // twelve months later.
                        if (license.ValidFor == 255)
                            expiry = DateTime.MaxValue;
                        else
                            expiry = license.StartDate.AddMonths(license.ValidFor);
                        package = license.Package;
                        features = license.Features;
                        // Addons are loaded only when a response key parses, so trial results
                        // always carry an empty addon list.
                        addons = GetAddons(customer, accountNumber.Value);
                        if (expiry > _timeProvider.UtcNow().Date)
                            return DeployedLicenseInfo.Create(accountNumber, LicenseStatus.Licensed, package, features, addons, expiry);
                    }
                }
                // Reached when a trial or key has ended, when the key parsed to null, or when the
                // account number is not numeric. A null LUL is set to now on this Customer
                // instance only, without saving it, so the grace window starts at this check.
                if (customer.LUL == null)
                    customer.LUL = _timeProvider.UtcNow();
                // The grace period runs LicenseGracePeriod days from LUL, and that end date is
                // reported as the expiry.
                DateTime graceValidity = customer.LUL.Value.AddDays(_vendorFeatures.LicenseGracePeriod);
                if (graceValidity > _timeProvider.UtcNow().Date)
                    return DeployedLicenseInfo.Create(accountNumber, LicenseStatus.ExpiredGracePeriod, package, features, addons, graceValidity);
            }
            catch (Exception)
            {
            }
            // Reports the last expiry worked out: now, the trial end or the key end.
            return DeployedLicenseInfo.Expired(features, accountNumber, expiry);
        }

        /// <summary>
        /// Restarts the trial. It takes the first Customer row in the tenant database, moves the
        /// start date to now, stores a matching FKey and clears SKey. It then saves and returns
        /// that tracked entity, which replaces the caller's instance.
        /// </summary>
        private async Task<Customer> RefreshCustomer(Guid tenantId)
        {
            using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);

            DateTime newLicenseStartDate = DateTime.UtcNow;

            Customer customer = await db.Customers.FirstOrDefaultAsync();
            customer.OriginalLicenseStartDate = newLicenseStartDate;
            // Uses the same hash and yyMMdd format that ValidateTrialDate rebuilds, so the next
            // check passes.
            customer.FKey = CalculateHash(newLicenseStartDate.AddYears(1).ToString("yyMMdd"));
            customer.SKey = null;

            await db.SaveChangesAsync();

            return customer;
        }

        /// <summary>
        /// ADKey holds the encrypted, comma-separated addon keys. Each key is checked against the
        /// account number, narrowed to int, and this server's identity. Keys that fail to parse or
        /// have expired are skipped silently.
        /// </summary>
        private List<AddonLicenseKey> GetAddons(Customer customer, long accountNumber)
        {
            if (string.IsNullOrEmpty(customer.ADKey))
                return new List<AddonLicenseKey>();
            string[] keys = RijndaelEncrypter.Decrypt(customer.ADKey).Split(",");
            List<AddonLicenseKey> addons = new();
            foreach (string key in keys)
            {
                try
                {
                    AddonLicenseKey addon = _addonKeyParser.ParseKey(key, (int)accountNumber);
                    // A key with a null ExpiryDate makes this comparison false, so keys with no
                    // expiry are always kept.
                    if (addon.ExpiryDate <= _timeProvider.UtcNow())
                    {
                        continue;
                    }
                    addons.Add(addon);
                }
                catch (Exception)
                {
                }
            }
            return addons;
        }
        /// <summary>
        /// Mirrors GetLicense but reads RKey with RecordingKeyGenerator. The trial branch offers no
        /// FKey recovery and grants no camera features, and no addons are read.
        /// </summary>
        public async Task<ICameraLicenseInfo> GetCameraLicense(Guid tenantId, Customer customer)
        {
            long? accountNumber = default;
            if (long.TryParse(customer.AccountNumber, out long _account))
                accountNumber = _account;

            DateTime expiry = _timeProvider.UtcNow();
            CameraPackage package = CameraPackage.NoFeatures;
            CameraFeature features = CameraFeature.None;
            try
            {
                if (customer.RKey == null || customer.RKey.Length == 0)
                {
                    expiry = customer.OriginalLicenseStartDate.AddDays(_vendorFeatures.TrialPeriod);
                    // Either hash mismatch ends in Expired with the default expiry.
                    if (!ValidateInstallDate(customer) || !ValidateTrialDate(customer))
                        return DeployedCameraLicenseInfo.Expired(accountNumber);
                    if (expiry > _timeProvider.UtcNow().Date)
                        return DeployedCameraLicenseInfo.Create(accountNumber, LicenseStatus.Trial, package, CameraFeature.None, expiry);
                }
                else
                    if (accountNumber.HasValue)
                {
                    // Unlike the access-control key, there is only one parse attempt; a throw is
                    // caught below and gives Expired.
                    RecordingKeyResponse license = _recordingKeyGenerator.ParseResponseKey(Encoding.ASCII.GetString(customer.RKey), accountNumber.Value);
                    if (license != null)
                    {
                        if (license.ValidFor == 255)
                            expiry = DateTime.MaxValue;
                        else
                            expiry = license.StartDate.AddMonths(license.ValidFor);
                        package = license.Package;
                        features = license.Features;
                        if (expiry > _timeProvider.UtcNow().Date)
                            return DeployedCameraLicenseInfo.Create(accountNumber, LicenseStatus.Licensed, package, features, expiry);
                    }
                }
                // Same grace rule as GetLicense, also setting LUL on the in-memory instance only.
                if (customer.LUL == null)
                    customer.LUL = _timeProvider.UtcNow();
                DateTime graceValidity = customer.LUL.Value.AddDays(_vendorFeatures.LicenseGracePeriod);
                if (graceValidity > _timeProvider.UtcNow().Date)
                    return DeployedCameraLicenseInfo.Create(accountNumber, LicenseStatus.ExpiredGracePeriod, package, features, graceValidity);
            }
            catch (Exception)
            {
            }
            return DeployedCameraLicenseInfo.Expired(accountNumber, expiry);

        }

        /// <summary>
        /// SequenceEqual compares bytes; a null DKey makes it throw, and GetLicense catches that
        /// and returns Expired.
        /// </summary>
        public bool ValidateInstallDate(Customer customer)
        {
            return CalculateHash(customer.OriginalLicenseStartDate.ToString("yyMMdd")).SequenceEqual(customer.DKey);
        }
        public bool ValidateTrialDate(Customer customer)
        {
            return CalculateHash(customer.OriginalLicenseStartDate.AddYears(1).ToString("yyMMdd")).SequenceEqual(customer.FKey);
        }
        /// <summary>
        /// For the digits-only yyMMdd strings used here, the UTF-7 bytes equal the ASCII bytes.
        /// DeployedLicenseManager hashes the same way, and both must stay in step.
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
