/*
 * Builds the work delegates for the two daily system jobs. Each delegate computes a cutoff that is
 * numOfDaysOld days before the current UTC time. It then picks either every enabled tenant or only
 * the default tenant, and opens each tenant's database one after another. The holiday delegate
 * refreshes holiday times before it purges holidays older than the cutoff, while the OTR delegate
 * only purges OTR rows. Both are async lambdas returned as Action, so the handle that calls them
 * gets control back at the first await.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Holidays;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.TaskManager
{
	static class SystemTasks
	{
		internal static Action<ITaskManagerHandle> ClearOldHolidays(IHolidayGenerator holidayGenerator, IMultiTenantConfigurationManager mtm, ITenantDatabaseLocator databaseLocator, IDatabaseOperations dbOperations, int numOfDaysOld)
		{
			return async (ITaskManagerHandle handle) =>
			{
				// For example, with numOfDaysOld = 2, a run at 00:05 UTC uses a cutoff of 00:05
				// UTC two days earlier.
				DateTime date = DateTime.UtcNow.AddDays(numOfDaysOld * -1);
				// Outside multi-tenant mode the list holds only the default tenant.
				List<TenantConfig> toProcess = mtm.MultiTenantMode ? mtm.GetEnabledTenants().ToList() : new List<TenantConfig>() { mtm.GetDefaulTenant(null) };
				foreach ( var tenant in toProcess)
				{
					// The using block disposes each tenant's database object before the next
					// tenant is opened.
					using (var db = await databaseLocator.LocateDatabase(tenant.Id))
					{
                        // Holiday times are updated before the purge, and the purge works on the
                        // raw connection of the same database object.
                        await holidayGenerator.UpdateHolidayTime(db);
						await dbOperations.PurgeOldHolidays(db.Database.GetDbConnection(), date);
                    }
				}
			};
		}

		internal static Action<ITaskManagerHandle> ClearOldOTR(IMultiTenantConfigurationManager mtm, ITenantDatabaseLocator databaseLocator, IDatabaseOperations dbOperations, int numOfDaysOld)
		{
			return async (ITaskManagerHandle handle) =>
			{
				// This uses the same cutoff rule as the holiday job.
				DateTime date = DateTime.UtcNow.AddDays(numOfDaysOld * -1);
				List<TenantConfig> toProcess = mtm.MultiTenantMode ? mtm.GetEnabledTenants().ToList() : new List<TenantConfig>() { mtm.GetDefaulTenant(null) };
				foreach (var tenant in toProcess)
				{
					using (var db = await databaseLocator.LocateDatabase(tenant.Id))
					{
						await dbOperations.PurgeOldOTRs(db.Database.GetDbConnection(), date);
					}
				}
			};
		}
	}
}
