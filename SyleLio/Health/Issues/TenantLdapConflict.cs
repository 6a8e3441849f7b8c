/*
 * Tracks the number of directory-sync user conflicts for one tenant and turns it into a health
 * status: any conflict is Critical, none is Ok. The count arrives in two ways and both go through
 * UpdateCount. RefreshAsync pulls it from the tenant database. The AD manager's UserConflict event
 * pushes it while subscribed, which is between StartAsync and StopAsync. Changed fires only when
 * the status flips, so a count moving from 5 to 7 updates Value silently.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AD;
using ProtectorNet.AD.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    public class TenantLdapConflict : IHealthIssue
    {
        private readonly IADManager _adManager;
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;

        public Guid TenantId { get; protected set; }
        public HealthIssueType Type => HealthIssueType.TenantLdapConflict;
        public HealthIssueSource Source => HealthIssueSource.Tenant;
        public DateTime? LastChange { get; protected set; }
        public HealthStatus? Status { get; protected set; }
        public string Value { get; protected set; }
        public DateTime? LastCheck { get; protected set; }

        /// <summary>
        /// Last count seen by UpdateCount; the parameterless GetLocalizedMessage formats this
        /// number.
        /// </summary>
        private int _conflictCount = 0;

        public TenantLdapConflict(IADManager adManager, ITenantDatabaseLocator tenantDatabaseLocator, Guid tenantId)
        {
            _adManager = adManager;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            TenantId = tenantId;
        }

        public Task StartAsync()
        {
            _adManager.UserConflict += _adManager_UserConflict;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            _adManager.UserConflict -= _adManager_UserConflict;
            return Task.CompletedTask;
        }

        public async Task RefreshAsync()
        {
            // The tenant database context is disposed when the method ends, after the count query
            // has completed.
            using var db = await _tenantDatabaseLocator.LocateDatabase(TenantId);

            UpdateCount(await db.LDAPConflicts.CountAsync());
        }

        public event EventHandler<HealthIssueChangedEventArgs> Changed;

        public string GetLocalizedMessage(CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            return GetLocalizedMessage(_conflictCount.ToString(), cultureInfo, session);
        }

        public string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            // The resource key is the issue type's name and the count fills {0}; a missing or
            // empty resource yields an empty string instead of a format call.
            var message = Lang.Health.ResourceManager.GetString(Type.ToString(), cultureInfo);
            return string.IsNullOrEmpty(message) ? string.Empty : string.Format(message, value);
        }

        private void _adManager_UserConflict(object sender, UserConflictEventArgs e)
        {
            UpdateCount(e.Count);
        }

        private void UpdateCount(int count)
        {
            // Status starts null, so the very first update always raises Changed, with OldStatus
            // null.
            var oldStatus = Status;
            LastCheck = DateTime.UtcNow;
            Value = count.ToString();
            _conflictCount = count;
            // Example: a count of 3 gives Critical, and a later count of 0 gives Ok and raises
            // Changed. LastCheck and Value are refreshed on every call whether or not the status
            // moves.
            Status = count > 0 ? HealthStatus.Critical : HealthStatus.Healthy;

            if (oldStatus != Status)
            {
                LastChange = DateTime.UtcNow;

                Changed?.Invoke(this, new HealthIssueChangedEventArgs
                {
                    OldStatus = oldStatus,
                    NewStatus = Status.Value,
                    Type = Type,
                    Value = count.ToString()
                });
            }
        }
    }
}
