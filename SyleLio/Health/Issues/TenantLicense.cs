/*
 * Derives a tenant's licence health from its expiry. The licence is Critical once it is expired,
 * in its grace period or past the critical date, Warning once past the warning date, and Ok
 * otherwise. RefreshAsync reads the tenant's single customer and fetches the licence through the
 * licence director. It caches the licence in _license and reports a value of the form
 * "Status|ExpiryDate". GetLocalizedMessage splits that value apart again; for a licence that is
 * not expired, it uses the cached licence to choose between warning and valid wording.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    public class TenantLicense : TimerHealthIssue
    {
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly ILicenseDirector _licenseDirector;

        /// <summary>
        /// Stays null until RefreshAsync finds a customer; until then the parameterless message is
        /// empty and the value overload falls back to the valid wording.
        /// </summary>
        private ILicenseInfo _license = null;

        public TenantLicense(ITenantDatabaseLocator tenantDatabaseLocator,
            ILicenseDirector licenseDirector,
            IServiceProvider serviceProvider,
            Guid tenantId) : base(serviceProvider, tenantId)
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _licenseDirector = licenseDirector;
        }

        public override HealthIssueSource Source => HealthIssueSource.Tenant;

        public override HealthIssueType Type => HealthIssueType.TenantLicenseExpiry;

        public override async Task RefreshAsync()
        {
            using var db = await _tenantDatabaseLocator.LocateDatabase(TenantId);
            // SingleOrDefault throws if the tenant database holds more than one customer; with
            // none, the tenant is reported Ok with an empty value.
            var customer = db.Customers.SingleOrDefault();
            if (customer == null)
            {
                UpdateStatus(HealthStatus.Healthy, string.Empty);
                return;
            }

            _license = await _licenseDirector.GetLicense(TenantId, customer, false);

            CalculateStatusDates(_license, out var warningDate, out var criticalDate);

            // Critical is tested first, so a date past both thresholds reports Critical rather
            // than Warning.
            if (_license.Status == LicenseStatus.ExpiredGracePeriod || _license.Status == LicenseStatus.Expired || criticalDate.HasValue && criticalDate.Value <= DateTime.UtcNow)
            {
                UpdateStatus(HealthStatus.Critical, _license.Status.ToString() + "|" + _license.ExpiryDate.ToString());
            }
            else if (warningDate.HasValue && warningDate.Value <= DateTime.UtcNow)
            {
                UpdateStatus(HealthStatus.Warning, _license.Status.ToString() + "|" + _license.ExpiryDate.ToString());
            }
            else
            {
                UpdateStatus(HealthStatus.Healthy, _license.Status.ToString() + "|" + _license.ExpiryDate.ToString());
            }
        }

        public override string GetLocalizedMessage(CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            if (_license == null)
                return string.Empty;

            return GetLocalizedMessage(_license.Status.ToString() + "|" + _license.ExpiryDate.ToString(), cultureInfo, session);
        }

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            // Splits the value built by RefreshAsync at the bar: the first part must be a
            // LicenseStatus name and the second a parseable date.
            var (licenseStatus, expiryDate) = (
                Enum.Parse<LicenseStatus>(value.Split("|")[0]),
                DateTime.Parse(value.Split("|")[1])
            );

            if (cultureInfo == null)
                cultureInfo = CultureInfo.InvariantCulture;

            // Admin sessions get their own date format; otherwise the short date pattern of the
            // current thread culture is used.
            var dateString = session != null ? expiryDate.ToAdminDateOnlyFormat(session) : expiryDate.ToShortDateString();

            switch (licenseStatus)
            {
                case LicenseStatus.Expired:
                    return string.Format(Lang.Health.ResourceManager.GetString("TenantLicense_Expired", cultureInfo), dateString);

                case LicenseStatus.ExpiredGracePeriod:
                    return string.Format(Lang.Health.ResourceManager.GetString("TenantLicense_ExpiredGracePeriod", cultureInfo), dateString);
            }

            if (_license == null)
                return string.Format(Lang.Health.ResourceManager.GetString("TenantLicense_Valid", cultureInfo), dateString);
            else
            {
                CalculateStatusDates(_license, out var warningDate, out var criticalDate);

                // Thresholds come from the cached licence, not the parsed value. The warning text
                // shows whole days left, rounded, so an expiry 10.4 days away shows 10.
                if (criticalDate.HasValue && criticalDate.Value <= DateTime.UtcNow ||
                    warningDate.HasValue && warningDate.Value <= DateTime.UtcNow)
                    return string.Format(Lang.Health.ResourceManager.GetString("TenantLicense_Warning", cultureInfo), Math.Round((expiryDate - DateTime.UtcNow).TotalDays));
                else
                    return string.Format(Lang.Health.ResourceManager.GetString("TenantLicense_Valid", cultureInfo), dateString);
            }
        }

        /// <summary>
        /// Defaults are the licence's own WarningDate and its ExpiryDate, and a positive setting
        /// replaces either with that many days before expiry. Example: expiry on day 100 with
        /// WarningValue 30 and CriticalValue 7 gives a warning from day 70 and critical from day
        /// 93. If ExpiryDate is null, an overridden date becomes null and that threshold never
        /// triggers.
        /// </summary>
        private void CalculateStatusDates(ILicenseInfo licenseInfo, out DateTime? warningDate, out DateTime? criticalDate)
        {
            warningDate = licenseInfo.WarningDate;
            criticalDate = licenseInfo.ExpiryDate;

            if (TryGetSettings(out var settings))
            {
                if (settings.WarningValue > 0)
                    warningDate = licenseInfo.ExpiryDate?.AddDays(-settings.WarningValue);

                if (settings.CriticalValue > 0)
                    criticalDate = licenseInfo.ExpiryDate?.AddDays(-settings.CriticalValue);
            }
        }
    }
}
