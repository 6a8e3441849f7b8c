/*
 * Keeps a process-wide cache of health settings per tenant and check type, filled from each
 * tenant's own database and written back through it. LoadTenant must run for a tenant before
 * TryGetSettings or GetByTenant return its entries. UpdateSettings saves to the database first and
 * then swaps the cached object.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Health
{
    public class HealthSettingsManager : IHealthSettingsManager
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Keys join the tenant Guid and the check type with two colons, giving one entry per
        /// tenant and type.
        /// </summary>
        private readonly ConcurrentDictionary<string, IHealthSettings> _healthSettings = new ConcurrentDictionary<string, IHealthSettings>();

        public HealthSettingsManager(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        public bool TryGetSettings(Guid tenantId, HealthIssueType type, out IHealthSettings settings)
        {
            return _healthSettings.TryGetValue(GetKey(tenantId, type), out settings);
        }

        public async Task LoadTenant(Guid tenantId)
        {
            // A fresh scope per call gives each load its own database context, which the using
            // declarations dispose when the method ends.
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await tenantDbLocator.LocateDatabase(tenantId);

            var settings = await db.HealthSettings.ToListAsync();
            // Deferred and evaluated over the single Defaults list read here, so Count,
            // UpdateDefaults and both AddRange calls see the same instances; enumerated after
            // settings.AddRange it would yield nothing.
            var missing = HealthDefaultSettings.Defaults.Where(e => !settings.Any(f => f.Id == e.Id));
            if (missing.Count() > 0)
            {
                await HealthDefaultSettings.UpdateDefaults(missing, db);

                db.HealthSettings.AddRange(missing);
                settings.AddRange(missing);
                await db.SaveChangesAsync();
            }

            foreach (var setting in settings)
                _healthSettings.AddOrUpdate(GetKey(tenantId, setting.Id), setting, (id, e) => e);
        }

        public IEnumerable<IHealthSettings> GetByTenant(Guid tenantId)
        {
            // Every key of a tenant begins with its Guid string, so the prefix match picks out
            // that tenant's entries.
            return _healthSettings.Where(e => e.Key.StartsWith(tenantId.ToString()))
                .Select(e => e.Value)
                .ToList();
        }

        public async Task UpdateSettings(Guid tenantId, IHealthSettings newSettings)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await tenantDbLocator.LocateDatabase(tenantId);

            // Matched by check type only; the tenant is fixed by the database chosen above.
            var dbRecord = await db.HealthSettings.FirstOrDefaultAsync(e => e.Id == newSettings.Id);
            if (dbRecord == null)
            {
                db.HealthSettings.Add(newSettings as HealthSettings);
            }
            else
            {
                dbRecord.Enabled = newSettings.Enabled;
                dbRecord.Interval = newSettings.Interval;
                dbRecord.WarningActions = newSettings.WarningActions;
                dbRecord.WarningValue = newSettings.WarningValue;
                dbRecord.WarningFrequency = newSettings.WarningFrequency;
                dbRecord.LastWarningNotify = newSettings.LastWarningNotify;
                dbRecord.CriticalActions = newSettings.CriticalActions;
                dbRecord.CriticalValue = newSettings.CriticalValue;
                dbRecord.CriticalFrequency = newSettings.CriticalFrequency;
                dbRecord.LastCritcalNotify = newSettings.LastCritcalNotify;
                dbRecord.Settings = newSettings.Settings;
            }

            await db.SaveChangesAsync();

            // The cache changes only if the type is already cached, and TryUpdate swaps it only
            // while the entry is still the object just read; a type added through the insert
            // branch reaches the cache on a later LoadTenant.
            if (TryGetSettings(tenantId, newSettings.Id, out var dictRecord))
                _healthSettings.TryUpdate(GetKey(tenantId, newSettings.Id), newSettings, dictRecord);
        }

        private string GetKey(Guid tenantId, HealthIssueType type) => $"{tenantId}::{type}";
    }
}
