/*
 * Keeps every tenant's health settings in one in-memory cache and writes changes through to that
 * tenant's database. LoadTenant reads the stored rows, inserts any issue types they lack using the
 * adjusted defaults, and caches the result. TryGetSettings answers only from the cache, so a
 * tenant must be loaded first. UpdateSettings saves to the database before it touches the cache.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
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
        /// Keyed by GetKey, so one dictionary holds the settings of all tenants side by side.
        /// </summary>
        private readonly ConcurrentDictionary<string, IHealthSettings> _healthSettings = new ConcurrentDictionary<string, IHealthSettings>();

        public HealthSettingsManager(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        public bool TryGetSettings(Guid tenantId, HealthIssueType type, out IHealthSettings settings) => _healthSettings.TryGetValue(GetKey(tenantId, type), out settings);

        public async Task LoadTenant(Guid tenantId)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using (var db = await tenantDbLocator.LocateDatabase(tenantId))
            {
                var settings = await db.HealthSettings.ToListAsync();

                // This query is deferred and is re-evaluated against settings each time it is
                // enumerated. It must therefore be added to the database before settings.AddRange,
                // after which it yields nothing.
                var missing = HealthDefaultSettings.Defaults
                    .Where(e => !settings.Any(f => f.Id == e.Id));

                if (missing.Count() > 0)
                {
                    // The defaults are adjusted before insertion so that the stored rows already
                    // reflect the customer's notification choices.
                    await HealthDefaultSettings.UpdateDefaults(missing, db);

                    db.HealthSettings.AddRange(missing);
                    settings.AddRange(missing);

                    await db.SaveChangesAsync();
                }

                // When a key is already cached, the update delegate returns the existing value.
                // Loading a tenant again therefore only adds keys it did not have and leaves
                // earlier cached objects as they are.
                foreach (var setting in settings)
                    _healthSettings.AddOrUpdate(GetKey(tenantId, setting.Id), setting, (id, e) => e);
            }
        }

        public async Task UpdateSettings(Guid tenantId, IHealthSettings newSettings)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using (var db = await tenantDbLocator.LocateDatabase(tenantId))
            {
                // The row is matched by issue type within the tenant's database. A missing row is
                // inserted; otherwise every field is copied onto the tracked record so that
                // SaveChangesAsync writes it.
                var dbRecord = await db.HealthSettings.FirstOrDefaultAsync(e => e.Id == newSettings.Id);
                if (dbRecord == null)
                {
                    db.HealthSettings.Add(newSettings as Db.HealthSettings);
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

                // The cache changes only after a successful save, and only when the key is already
                // present, so an unloaded key stays absent. The cache then holds the passed-in
                // object rather than the database record.
                if (TryGetSettings(tenantId, newSettings.Id, out IHealthSettings dictRecord))
                    _healthSettings.TryUpdate(GetKey(tenantId, newSettings.Id), newSettings, dictRecord);
            }
        }

        private string GetKey(Guid tenantId, HealthIssueType type) => $"{tenantId}::{type}";
    }
}
