/*
 * Supplies the starting health-check settings for a tenant: a fixed list of per-check defaults,
 * and a step that overwrites parts of the database-size and license-expiry entries from the
 * tenant's customer record. LoadTenant in the settings manager picks the defaults whose check type
 * has no saved row, passes them through UpdateDefaults and then saves them. Customer options
 * therefore shape only checks being written for the first time, and never change rows that already
 * exist.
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
        /// Changes the given instances in place and returns nothing, so the caller must later save
        /// these same objects. This works only when the sequence yields the same instances on every
        /// pass, as the deferred query from LoadTenant does over its single Defaults list.
        /// </summary>
        public static async Task UpdateDefaults(IEnumerable<HealthSettings> missingSettings, MainDatabaseContext db)
        {
            // SingleOrDefaultAsync gives null for an empty Customers table, in which case every
            // default stays as listed, and throws if the table holds more than one row.
            var customer = await db.Customers.SingleOrDefaultAsync();
            if (customer == null)
                return;

            // Null when this check already has a saved row, so saved values are never touched
            // here.
            var dbSize = missingSettings.FirstOrDefault(e => e.Id == HealthIssueType.TenantDatabaseSize);
            if (dbSize != null)
            {
                // The check is on if any notify option is set; for example, only
                // NotifyDealerOfDatabaseSize true gives Enabled true and, below, WarningActions of
                // EmailDealer alone.
                dbSize.Enabled = customer.ShowDatabaseSizeBanner || customer.NotifyDealerOfDatabaseSize || customer.NotifySystemAdminOfDatabaseSize;
                // The customer's percent and frequency replace the listed 75 and 168, while
                // critical values and actions keep their listed defaults.
                dbSize.WarningValue = customer.DatabaseNotifyPercent;
                // Cleared first so the flags come only from the customer's three options and none
                // of the listed warning actions survive.
                dbSize.WarningActions = HealthActionFlags.None;
                dbSize.WarningFrequency = customer.DatabaseNotifyFrequency;
                if (customer.ShowDatabaseSizeBanner)
                    dbSize.WarningActions |= HealthActionFlags.Icon;
                if (customer.NotifyDealerOfDatabaseSize)
                    dbSize.WarningActions |= HealthActionFlags.EmailDealer;
                if (customer.NotifySystemAdminOfDatabaseSize)
                    dbSize.WarningActions |= HealthActionFlags.WebpushSysAdmins;
            }

            // For license expiry only the warning actions come from the customer; Enabled,
            // interval, frequencies and critical actions keep the listed values.
            var licenseExpiry = missingSettings.FirstOrDefault(e => e.Id == HealthIssueType.TenantLicenseExpiry);
            if (licenseExpiry != null)
            {
                // No option maps to Icon, so once a customer row exists the listed warning icon is
                // dropped, and with both options off the warning actions end up None.
                licenseExpiry.WarningActions = HealthActionFlags.None;
                if (customer.NotifyDealerOfLicenseExpiry)
                    licenseExpiry.WarningActions |= HealthActionFlags.EmailDealer;
                if (customer.NotifySystemAdminOfLicenseExpiry)
                    licenseExpiry.WarningActions |= HealthActionFlags.WebpushSysAdmins;
            }
        }

        /// <summary>
        /// One entry per check type, written for a tenant only when that type has no saved row.
        /// Frequencies are in hours, for example TimeSpan.FromDays(7).TotalHours gives 168. Values
        /// are percentages. Each read builds new instances, so a change made to them for one
        /// tenant reaches no other.
        /// </summary>
        public static List<HealthSettings> Defaults => new List<HealthSettings>
        {
            new HealthSettings
            {
                // Members an entry leaves out, such as WarningValue for ADConnection or Interval
                // for WorkerStatus, keep whatever HealthSettings starts them at. The two queue
                // checks run every 30 seconds and go from warning at 70 to critical at 90 percent,
                // repeating critical actions every 12 hours.
                Id = HealthIssueType.FtpQueueFile,
                Enabled = true,
                Interval = TimeSpan.FromSeconds(30),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer,
                WarningValue = 70,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.WebpushSysAdmins | HealthActionFlags.EmailDealer,
                CriticalValue = 90,
                CriticalFrequency = 12
            },
            new HealthSettings
            {
                Id = HealthIssueType.EmailQueueDepth,
                Enabled = true,
                Interval = TimeSpan.FromSeconds(30),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer,
                WarningValue = 70,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.WebpushSysAdmins | HealthActionFlags.EmailDealer,
                CriticalValue = 90,
                CriticalFrequency = 12
            },
            new HealthSettings
            {
                Id = HealthIssueType.ADConnection,
                Enabled = true,
                Interval = TimeSpan.FromMinutes(10),
                WarningActions = HealthActionFlags.Icon,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.WebpushSysAdmins | HealthActionFlags.EmailDealer,
                CriticalFrequency = (int)TimeSpan.FromDays(7).TotalHours
            },
            new HealthSettings
            {
                Id = HealthIssueType.TenantLicenseExpiry,
                Enabled = true,
                Interval = TimeSpan.FromHours(1),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins,
                WarningFrequency = (int)TimeSpan.FromDays(7).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins | HealthActionFlags.EmailDealer,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings
            {
                Id = HealthIssueType.TenantDatabaseSize,
                Enabled = true,
                Interval = TimeSpan.FromHours(1),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins,
                WarningValue = 75,
                WarningFrequency = (int)TimeSpan.FromDays(7).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins | HealthActionFlags.EmailDealer,
                CriticalValue = 90,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings
            {
                Id = HealthIssueType.Ransomware,
                Enabled = true,
                Interval = TimeSpan.FromHours(6),
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins,
                WarningValue = 75,
                WarningFrequency = (int)TimeSpan.FromDays(3).TotalHours,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins,
                CriticalValue = 80,
                CriticalFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings
            {
                Id = HealthIssueType.WorkerStatus,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins,
                WarningFrequency = (int)TimeSpan.FromDays(1).TotalHours
            },
            new HealthSettings
            {
                Id = HealthIssueType.PollerStatus,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon
            },
            new HealthSettings
            {
                Id = HealthIssueType.Replicator,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon,
                CriticalActions = HealthActionFlags.Icon | HealthActionFlags.EmailDealer | HealthActionFlags.WebpushSysAdmins,
            },
            new HealthSettings
            {
                Id = HealthIssueType.DealerDR,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon,
            },
            new HealthSettings
            {
                Id = HealthIssueType.IIS,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon,
            },
            new HealthSettings
            {
                Id = HealthIssueType.BOFirmwareVersion,
                Enabled = true,
                WarningActions = HealthActionFlags.Icon,
            },
        };

    }
}
