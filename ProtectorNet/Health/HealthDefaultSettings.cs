/*
 * Supplies the built-in health settings used when a tenant's database has no row for an issue
 * type, and reshapes two of them from the customer's stored notification preferences.
 * HealthSettingsManager.LoadTenant picks out the entries the tenant is missing and passes them to
 * UpdateDefaults with the tenant's database context. It then saves and caches those same objects,
 * so any change UpdateDefaults makes is what gets stored.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Health
{
    public static class HealthDefaultSettings
    {
        /// <summary>
        /// One entry per issue type. Frequencies are derived from day counts as whole hours: 1 day
        /// gives 24, 3 days gives 72 and 7 days gives 168. Entries that leave out Interval,
        /// WarningValue, CriticalValue or a frequency keep whatever HealthSettings assigns by
        /// default. In the ThumbprintManagerHealth entry the critical value (20) sits below the
        /// warning value (30). That is the reverse of the other entries, where critical is the
        /// higher number, such as 75 and 90 for DatabaseSize. Each read builds new instances, so a
        /// change made to them for one tenant reaches no other.
        /// </summary>
        public static List<HealthSettings> Defaults => new List<HealthSettings>()
        {
            new HealthSettings()
            {
                // The local and remote file write access entries are identical: checked every 30
                // seconds, warning at 70 and critical at 90. Their critical frequency of 12 is
                // given as a plain number rather than derived from a TimeSpan.
                Id = HealthIssueType.LocalFileWriteAccess,
                Enabled = true,
                Interval = TimeSpan.FromSeconds(30),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers,
                WarningValue = 70,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                CriticalValue = 90,
                CriticalFrequency = 12,
            },
            new HealthSettings()
            {
                Id = HealthIssueType.RemoteFileWriteAccess,
                Enabled = true,
                Interval = TimeSpan.FromSeconds(30),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers,
                WarningValue = 70,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                CriticalValue = 90,
                CriticalFrequency = 12,
            },
            new HealthSettings()
            {
                Id = HealthIssueType.IterationFailedEmailDelivery,
                Enabled = true,
                Interval = TimeSpan.FromMinutes(10),
                WarningActions = HealthActionFlags.Icon,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                CriticalFrequency = (int)TimeSpan.FromDays(7).TotalHours
            },
            new HealthSettings()
            {
                Id = HealthIssueType.TenantLicenseExpiry,
                Enabled = true,
                Interval = TimeSpan.FromHours(1),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailSysAdmins | HealthActionFlags.EmailDealer,
                WarningFrequency = (int)TimeSpan.FromDays(7).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailSysAdmins | HealthActionFlags.EmailUsers | HealthActionFlags.EmailDealer,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings()
            {
                Id = HealthIssueType.TenantDatabaseSize,
                Enabled = true,
                Interval = TimeSpan.FromHours(1),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                WarningValue = 75,
                WarningFrequency = (int)TimeSpan.FromDays(7).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailDealer | HealthActionFlags.EmailSysAdmins,
                CriticalValue = 90,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings()
            {
                Id = HealthIssueType.PendingSoftwareUpdates,
                Enabled = true,
                Interval = TimeSpan.FromHours(6),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                WarningValue = 75,
                WarningFrequency = (int)TimeSpan.FromDays(3).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                CriticalValue = 80,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings()
            {
                Id = HealthIssueType.LogHealth,
                Enabled = true,
                WarningActions =  HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                WarningFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings()
            {
                Id = HealthIssueType.TemporaryFileHealth,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon
            },
            new HealthSettings()
            {
                Id = HealthIssueType.TemporaryExportHealth,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins
            },
            new HealthSettings()
            {
                Id = HealthIssueType.ObsoleteKeyHealth,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon
            },
            new HealthSettings()
            {
                Id = HealthIssueType.PendingNotificationHealth,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon
            },
            new HealthSettings()
            {
                Id = HealthIssueType.ThumbprintManagerHealth,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                WarningValue = 30,
                WarningFrequency = (int)TimeSpan.FromDays(3).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailUsers | HealthActionFlags.EmailSysAdmins,
                CriticalValue = 20,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            }
        };

        /// <summary>
        /// Only the DatabaseSize and LicenseExpiry entries are changed, and only when they are
        /// among the missing ones. The objects are edited in place and nothing is saved here.
        /// Critical actions, values and frequencies are never touched.
        /// </summary>
        public async static Task UpdateDefaults(IEnumerable<HealthSettings> missingSettings, Db.MainDatabaseContext db)
        {
            // The first customer row the query returns supplies the preferences. With no customer
            // row, every missing default is left exactly as declared.
            var customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null) return;

            var dbSize = missingSettings.FirstOrDefault(e => e.Id == HealthIssueType.TenantDatabaseSize);
            if (dbSize != null)
            {
                // The check is enabled when any of the three database-size notifications is on.
                // With all three off it is disabled, and its warning actions end up None.
                dbSize.Enabled = customer.ShowDatabaseSizeBanner || customer.NotifyDealerOfDatabaseSize || customer.NotifySystemAdminOfDatabaseSize;
                // The declared warning value of 75 and frequency of 168 are replaced by the
                // customer's stored values.
                dbSize.WarningValue = customer.DatabaseNotifyPercent;
                // Warning actions are rebuilt from nothing, so the default's Banner and EmailUsers
                // are dropped and EmailUsers is never added back. For example, banner on, dealer
                // off and admin on gives Banner | EmailSystemAdmin.
                dbSize.WarningActions = HealthActionFlags.None;
                dbSize.WarningFrequency = customer.DatabaseNotifyFrequency;

                if (customer.ShowDatabaseSizeBanner) dbSize.WarningActions |= HealthActionFlags.Icon;
                if (customer.NotifyDealerOfDatabaseSize) dbSize.WarningActions |= HealthActionFlags.EmailDealer;
                if (customer.NotifySystemAdminOfDatabaseSize) dbSize.WarningActions |= HealthActionFlags.EmailSysAdmins;
            }

            var licenseExpiry = missingSettings.FirstOrDefault(e => e.Id == HealthIssueType.TenantLicenseExpiry);
            if (licenseExpiry != null)
            {
                // Only the warning actions change. Enabled stays true and the default's Banner is
                // always dropped, so with neither preference set the check stays enabled with no
                // warning actions, while its critical actions still include Banner.
                licenseExpiry.WarningActions = HealthActionFlags.None;

                if (customer.NotifyDealerOfLicenseExpiry) licenseExpiry.WarningActions |= HealthActionFlags.EmailDealer;
                if (customer.NotifySystemAdminOfLicenseExpiry) licenseExpiry.WarningActions |= HealthActionFlags.EmailSysAdmins;
            }
        }
    }
}
