/*
 * Builds the two daily maintenance jobs as closures over the services they need. Each run computes
 * a UTC cut-off numOfDaysOld days back. It picks the enabled tenants in multi-tenant mode, or only
 * the default tenant otherwise, and opens each tenant's database context in turn. A failure is
 * logged and the loop moves on to the next tenant.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Holidays;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.TaskManager
{
    static class SystemTasks
    {
        internal static Action<ITaskManagerHandle> ClearOldHolidays(IHolidayGenerator holidayGenerator, IMultiTenantConfigurationManager mtm, ITenantDatabaseLocator databaseLocator, IDatabaseOperations dbOperations, ILogger<LocalTaskManager> logger, int numOfDaysOld)
        {
            return async (handle) =>
            {
                // Computed on every run, so with numOfDaysOld 2 a run at 12:00 UTC gives a cut-off
                // of 12:00 UTC two days earlier.
                var date = DateTime.UtcNow.AddDays(numOfDaysOld * -1);
                var results = new List<Task>();

                var toProcess = mtm.MultiTenantMode
                    ? mtm.GetEnabledTenants().ToList()
                    : new List<TenantConfig>() { mtm.GetDefaulTenant(null) };

                foreach (var item in toProcess)
                {
                    try
                    {
                        // One context per tenant, disposed after its work. The holiday update and
                        // the purge share that context and its connection.
                        using (MainDatabaseContext db = await databaseLocator.LocateDatabase(item.Id))
                        {
                            await holidayGenerator.UpdateHolidayTime(db);
                            await dbOperations.PurgeOldHolidays(db.Database.GetDbConnection(), date);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching per tenant keeps one tenant's failure from stopping the rest.
                        logger.LogError(ex, "Failed to clear old holidays for tenant {0}: {1}", item.Id, ex.Message);

                    }
                }
            };
        }

        internal static Action<ITaskManagerHandle> ClearOldOTR(IMultiTenantConfigurationManager mtm, ITenantDatabaseLocator databaseLocator, IDatabaseOperations dbOperations, ILogger<LocalTaskManager> logger, int numOfDaysOld)
        {
            return async (handle) =>
            {
                var date = DateTime.UtcNow.AddDays(numOfDaysOld * -1);
                var results = new List<Task>();

                var toProcess = mtm.MultiTenantMode
                    ? mtm.GetEnabledTenants().ToList()
                    : new List<TenantConfig>() { mtm.GetDefaulTenant(null) };
                foreach (var item in toProcess)
                {
                    try
                    {
                        using (MainDatabaseContext db = await databaseLocator.LocateDatabase(item.Id))
                        {
                            // Purges with the cut-off computed at the start of this run.
                            await dbOperations.PurgeOldOTRs(db.Database.GetDbConnection(), date);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Failed to purge OTRS for tenant {0}: {1}", item.Id, ex.Message);
                    }
                }
            };

        }
    }
}
