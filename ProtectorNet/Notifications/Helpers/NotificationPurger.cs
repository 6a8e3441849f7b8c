/*
 * Purges stored notification records for each tenant along three paths: a weekly retention purge
 * scheduled by StartAsync or UpdateTenantSchedule, a date purge requested by the caller, and a
 * limit purge started by OnNotification once a tenant's in-memory count passes the customer's
 * limit. Every path first claims the tenant through StartTenantPurge, so only one purge per tenant
 * runs at a time, and releases it through FinishTenantPurge. The work itself happens in
 * PurgeNotifications. It can archive each batch to a CSV file, then deletes the linked rows and
 * the notifications in a transaction, and only then removes the snapshot files from storage. The
 * retention path also clears expired snapshots.
 */
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.IO;
using ProtectorNet.Config.Abstract;
using Microsoft.Extensions.Logging;
using ProtectorNet.Storage.Snapshots;

namespace ProtectorNet.Notifications.Helpers;

public class NotificationPurger
{
	private readonly IMultiTenantConfigurationManager _mtfConfig;
	private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
	private readonly IDatabaseOperations _databaseOperations;
	private readonly ITaskManager _taskManager;
	private readonly ITenantCacheClient _tenantCacheClient;
	private readonly MessageGenerator _messageGenerator;
	private readonly ILogger<NotificationPurger> _logger;
	private readonly WebServerOptions _webServerOptions;
	private readonly IPathLocator _pathLocator;
	private readonly ISnapshotStorage _snapshotStorage;
	/// <summary>
	/// Guards _activeTenants, because List is not thread-safe and purges can start from timer
	/// callbacks and notification events at once.
	/// </summary>
	private readonly object _lock = new();
	/// <summary>
	/// Tenant ids with a purge in progress. A tenant appears at most once, so a second request for
	/// the same tenant is dropped, not queued.
	/// </summary>
	private readonly List<Guid> _activeTenants = new();
	/// <summary>
	/// Per-tenant count of stored notifications, kept in memory. It is seeded from the database,
	/// raised by one for each event in OnNotification, and lowered by the number of ids each
	/// finished purge was given.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, long> _notificationCount = new();
	/// <summary>
	/// Serialises row writes to archive files, which several purges may share.
	/// </summary>
	private static readonly object _archiveLock = new();

	public NotificationPurger(IMultiTenantConfigurationManager mtfConfig, ITenantDatabaseLocator tenantDatabaseLocator, ITaskManager taskManager, IDatabaseOperations databaseOperations, ITenantCacheClient tenantCacheClient, ILogger<NotificationPurger> logger, MessageGenerator messageGenerator, IPathLocator pathLocator, ISnapshotStorage snapshotStorage, WebServerOptions webServerOptions)
	{
		_mtfConfig = mtfConfig;
		_tenantDatabaseLocator = tenantDatabaseLocator;
		_taskManager = taskManager;
		_databaseOperations = databaseOperations;
		_tenantCacheClient = tenantCacheClient;
		_messageGenerator = messageGenerator;
		_logger = logger;
		_pathLocator = pathLocator;
		_snapshotStorage = snapshotStorage;
		_webServerOptions = webServerOptions;
	}

	/// <summary>
	/// Each tenant gets its own try block, so an error in one tenant's database is logged and the
	/// loop moves on to the next. A tenant with no database or no Customer row is skipped, and its
	/// count is not seeded.
	/// </summary>
	public async Task StartAsync()
	{
		var tenants = _mtfConfig.GetEnabledTenants();
		foreach (var tenant in tenants)
		{
			try
			{
				using (var db = await _tenantDatabaseLocator.LocateDatabase(tenant.Id))
				{
					if (db == null) continue;
					var customer = await db.Customers.FirstOrDefaultAsync();
					if (customer == null) continue;
					if (customer.IsPurgeNotificationEnabled && customer.PurgeTime.HasValue)
					{
						// The task id puts the tenant id before "::" so that PerformRetentionPurge
						// can recover the tenant from the handle. PurgeDay and the hour and minute
						// of PurgeTime are read in local time.
						var handle = _taskManager.Schedule($"{tenant.Id}::Purge", TimeZoneInfo.Local,
							customer.PurgeDay!.Value, customer.PurgeTime.Value.Hour,
							customer.PurgeTime.Value.Minute,
							TimeSpan.FromDays(1),
							TaskType.System, PerformRetentionPurge);
						_logger.LogInformation("Scheduling auto purge for tenant {0} at {1}", tenant.Id, handle.WillExecuteOn);
					}

					// TryAdd leaves any count that OnNotification has already seeded for this
					// tenant unchanged.
					_notificationCount.TryAdd(tenant.Id, await _databaseOperations.QueryNotificationCount((IDbConnection)db.Database.GetDbConnection()));
				}
			}
			catch (Exception ex)
			{
				_logger.LogError("Error occurred while starting NotificationPurger: {0}", ex);
			}
		}
	}

	/// <summary>
	/// Returns at once when the tenant already has a purge running. Unlike the other purge entry
	/// points it returns a Task, so the caller can await it and sees its exceptions.
	/// </summary>
	public async Task PerformDatePurge(Guid tenantId, DateTime cutoffDate)
	{
		if (!StartTenantPurge(tenantId)) return;
		try
		{
			using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
			var customer = await GetCustomer(tenantId);
			_logger.LogInformation("Starting purge of notifications older than {0} from {1}", cutoffDate, tenantId);
			var notIds =
				await _databaseOperations.QueryNotificationsByAge((IDbConnection)db.Database.GetDbConnection(), cutoffDate);
			await PurgeNotifications(tenantId, db, customer.StorePurgedNotifications, notIds);
		}
		finally
		{
			FinishTenantPurge(tenantId);
		}
	}

	/// <summary>
	/// Declared async void because it is handed to the task manager as a callback. Nothing awaits
	/// it, so every exception has to be caught and logged here.
	/// </summary>
	public async void PerformRetentionPurge(ITaskManagerHandle handle)
	{
		try
		{
			// The handle id has the form "{tenantId}::Purge", and the part before "::" is parsed.
			// An id that does not start with a Guid is ignored.
			if (!Guid.TryParse(handle.Id.Split("::")[0], out var tenantId)) return;
			if (!StartTenantPurge(tenantId)) return;
			try
			{
				using (var db = await _tenantDatabaseLocator.LocateDatabase(tenantId))
				{
					var customer = await GetCustomer(tenantId);
					var notIds =
						await _databaseOperations.QueryNotificationsByExpiresOn((IDbConnection)db.Database.GetDbConnection());
					_logger.LogInformation("Starting auto purge of {0} notifications from {1}", notIds.Count(), tenantId);
					await PurgeNotifications(tenantId, db, customer.StorePurgedNotifications, notIds);
					// Runs after the notification purge on the same context, and removes snapshots
					// that have expired on their own.
					await PurgeSnapshots(tenantId, db);
				}
			}
			finally
			{
				FinishTenantPurge(tenantId);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("Exception performing retention purge: {0}", ex);
		}
	}

	/// <summary>
	/// Started from OnNotification without being awaited. batchSize is the customer's
	/// NotificationPurgeBatch, and it is passed to QueryNotificationsByCutoff to choose which ids
	/// are removed.
	/// </summary>
	public async void PerformLimitPurge(Guid tenantId, long batchSize)
	{
		try
		{
			if (!StartTenantPurge(tenantId)) return;
			try
			{
				using (var db = await _tenantDatabaseLocator.LocateDatabase(tenantId))
				{
					var customer = await GetCustomer(tenantId);
					_logger.LogInformation("Starting limit purge of {0} notifications from {1}", batchSize, tenantId);
					var notIds =
						await _databaseOperations.QueryNotificationsByCutoff((IDbConnection)db.Database.GetDbConnection(),
							batchSize);
					await PurgeNotifications(tenantId, db, customer.StorePurgedNotifications, notIds);
				}
			}
			finally
			{
				FinishTenantPurge(tenantId);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("Exception performing limit purge: {0}", ex);
		}
	}

	/// <summary>
	/// Call once for each new notification. The first call for an unseen tenant seeds its count
	/// from the database before adding one.
	/// </summary>
	public async void OnNotification(Guid tenantId)
	{
		try
		{
			using (var db = await _tenantDatabaseLocator.LocateDatabase(tenantId))
			{
				if (db == null) return;
				if (!_notificationCount.ContainsKey(tenantId))
					_notificationCount.TryAdd(tenantId,
						await _databaseOperations.QueryNotificationCount((IDbConnection)db.Database
							.GetDbConnection()));
				// AddOrUpdate raises the stored value by one atomically; cnt is the value before it.
				var cnt = _notificationCount.AddOrUpdate(tenantId, 1, (_, c) => c + 1) - 1;

				var customer = await GetCustomer(tenantId);
				// A NotificationLimit of 0 turns limit purging off. Example: with a limit of 1000
				// and a stored count of 1000, 1001 > 1000 starts a purge. While that purge runs,
				// StartTenantPurge turns away the purges that later events try to start.
				if (cnt + 1 > customer.NotificationLimit && customer.NotificationLimit != 0)
					PerformLimitPurge(tenantId, customer.NotificationPurgeBatch);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("Error in OnNotification {0}", ex);
		}
	}

	public void UpdateTenantSchedule(Guid tenantId, DayOfWeekMultiSelection days, DateTime startTime)
	{
		// Uses the same "{tenantId}::Purge" id as StartAsync, so PerformRetentionPurge can parse
		// the tenant from it.
		_taskManager.Schedule($"{tenantId}::Purge", TimeZoneInfo.Local,
			days, startTime.Hour,
			startTime.Minute,
			TimeSpan.FromDays(1),
			TaskType.System, PerformRetentionPurge);
	}

	public void CancelTenantSchedule(Guid tenantId)
	{
		// Cancels by the same id the schedule was created under.
		_taskManager.Cancel($"{tenantId}::Purge");
	}
	
	/// <summary>
	/// Reads the Customer from the tenant cache under the key "Customer". On a miss it loads the
	/// first Customer row and caches it until ten minutes after now in UTC. Returns null when the
	/// tenant has no database.
	/// </summary>
	private async Task<Customer> GetCustomer(Guid tenantId)
	{
		var customer = _tenantCacheClient.Get<Customer>(tenantId, "Customer");
		if (customer != null) return customer;
		using (var db = await _tenantDatabaseLocator.LocateDatabase(tenantId))
		{
			if (db == null) return null;
			customer = await db.Customers.FirstOrDefaultAsync();
			_tenantCacheClient.Set(tenantId, "Customer", customer, DateTime.UtcNow.AddMinutes(10));
			return customer;
		}
	}
	
	/// <summary>
	/// Returns false if the tenant already has a purge running. After a true result the caller must
	/// call FinishTenantPurge, or every later purge for that tenant is refused.
	/// </summary>
	private bool StartTenantPurge(Guid tenantId)
	{
		lock (_lock)
		{
			if (_activeTenants.Contains(tenantId)) return false;
			_activeTenants.Add(tenantId);
			_logger.LogInformation("Starting purge for tenant {0}", tenantId);
			return true;
		}
	}

	private void FinishTenantPurge(Guid tenantId)
	{
		lock (_lock)
		{
			// Finishing a tenant that is not marked active does nothing.
			if (!_activeTenants.Contains(tenantId)) return;
			_activeTenants.Remove(tenantId);
		}
	}
	
	/// <summary>
	/// Takes the ids in fixed batches, optionally appends them to an archive file, and deletes each
	/// batch in its own transaction. Errors are logged and not rethrown.
	/// </summary>
	private async Task PurgeNotifications(Guid tenantId, MainDatabaseContext db, bool store, IEnumerable<long> notificationIds)
	{
		StreamWriter stream = null;
		FileStream file = null;
		try
		{
			// A timeout of 0 removes the command time limit, because deletes across many tables
			// can run long.
			db.Database.SetCommandTimeout(0);
			if(store)
			{
				// The archive goes under WebServerPath/archive, with a file name made from the
				// local time to the minute in the form "yyyy-MM-dd HH-mm.csv".
				var archiveDir = Path.Combine(_pathLocator.WebServerPath, "archive");
				if (!Directory.Exists(archiveDir)) Directory.CreateDirectory(archiveDir);
				file = new FileStream(
					Path.Combine(archiveDir,
						DateTime.Now.ToString("yyyy-MM-dd HH-mm") + ".csv"),
					FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				stream = new StreamWriter(file);
			}

			// Feeds Percent and EstimatedCompletion in the progress log lines, based on StartedOn
			// and Processed.
			var context = new PurgeContext()
			{
				StartedOn = DateTime.UtcNow,
				NotificationIds = notificationIds,
				Processed = 0
			};
			const int batchSize = 2500;

			// Example: 6000 ids give batches at n = 0, 2500 and 5000, holding 2500, 2500 and 1000
			// ids.
			for (int n = 0; n < notificationIds.Count(); n += batchSize)
			{
				context.Processed = n;
				var deleteIds = notificationIds.Skip(n).Take(batchSize);
				// The first batch is logged without a percentage or estimate, because nothing has
				// been processed yet to measure a rate from.
				if (n > 0)
					_logger.LogInformation("Purging {0}-{1}/{2} notifications, {3}% Est Complete: {4}", n,
						n +
						deleteIds.Count(),
						notificationIds.Count(), context.Percent, context.EstimatedCompletion.ToLocalTime());
				else
					_logger.LogInformation("Purging {0}-{1}/{2} notifications", n, n + deleteIds.Count(),
						notificationIds.Count());
				
				if (store)
				{
					// Loaded without tracking, together with every related entity the message
					// generator and the CSV row read.
					var nots = await db.StoredNotifications
						.AsNoTracking()
						.Include(e => e.Partition)
						.Include(e => e.CameraNotificationAssociation)
						.Include(e => e.PanelNotification)
						.Include(e => e.PanelNotification.Panel)
						.Include(e => e.PanelNotification.Panel.Site)
						.Include(e => e.UserNotification)
						.Include(e => e.ReaderNotification)
						.Include(e => e.ReaderNotification.Reader)
						.Include(e => e.DoorNotification)
						.Include(e => e.DoorNotification.Door)
						.Include(e => e.CardNotification)
						.Include(e => e.CardNotification.Card)
						.Include(e => e.ElevatorNotification)
						.Include(e => e.ElevatorNotification.Elevator)
						.Include(e => e.FloorNotification)
						.Include(e => e.FloorNotification.Floor)
						.Include(e => e.InputNotification)
						.Include(e => e.InputNotification.Input)
						.Include(e => e.OutputNotification)
						.Include(e => e.OutputNotification.Output)
						.Include(e => e.MessageNotification)
						.Include(e => e.ActionPlanNotification)
						.Include(e => e.AreaNotification)
						.Where(e => deleteIds.Contains(e.Id))
						.ToListAsync();

					foreach (var not in nots)
					{
						var msg = await _messageGenerator.ConvertToOld(tenantId, not, _webServerOptions.DefaultLanguage);
						// Each row holds the local time, partition name, state type and state
						// value, followed by the generated message in quotes.
						lock (_archiveLock)
						{
							file.Seek(0, SeekOrigin.End);
							stream.WriteLine($"{not.LocalTime},\"{CsvEscape(not.Partition.Name)}\",{not.StateType},{not.StateVal},\"{CsvEscape(msg.Message)}\"");
							stream.Flush();
						}
					}
				}
				
				// One transaction per batch, so a failure rolls back only the current batch.
				// Earlier batches stay deleted and archived.
				using (var transaction = db.Database.BeginTransaction()) {
					// Snapshot ids and storage keys are read before the association and snapshot
					// rows are deleted, because afterwards they could no longer be looked up.
					var snapshotIds = await db.CameraNotificationAssociations.Where(e => deleteIds.Contains(e.NotificationId) && e.HasSnapshot).Select(e => e.Notification.UniqueId).ToListAsync();
					var snapshotKeys = await QuerySnapshotKeys(db, snapshotIds);
					// These are EF Core batch deletes (ExecuteDeleteAsync), which run in the database
					// without loading entities. Child tables come before StoredNotifications, and
					// acknowledgements and requirements come before AlertNotifications, so that
					// references to a row are removed before the row itself.
					await db.ActionPlanNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.AlertAcknowledgements.Where(e => deleteIds.Contains(e.AlertNotificationId)).ExecuteDeleteAsync();
					await db.AlertRequirements.Where(e => deleteIds.Contains(e.AlertNotificationId)).ExecuteDeleteAsync();
					await db.AlertNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.AreaNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.CameraNotificationAssociations.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.CardNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.DoorNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.ElevatorNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.FloorNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.InputNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.MessageNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.OutputNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.PanelNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.ReaderNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.UserNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.AlarmPartitionNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.AlarmZoneNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.AlarmPanelNotifications.Where(e => deleteIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					// Snapshot metadata is deleted before the snapshots it belongs to.
					await db.CameraSnapshotMetadata.Where(e => snapshotIds.Contains(e.Snapshot.NotificationId)).ExecuteDeleteAsync();
					await db.CameraSnapshots.Where(e => snapshotIds.Contains(e.NotificationId)).ExecuteDeleteAsync();
					await db.StoredNotifications.Where(e => deleteIds.Contains(e.Id)).ExecuteDeleteAsync();
					await transaction.CommitAsync();
					// Storage files are removed only after the commit, so a batch that is rolled
					// back keeps its snapshot files.
					if(snapshotKeys.Any()) await DeleteSnapshots(tenantId, snapshotKeys);
				}
			}

			// Lowered only after every batch succeeds. An exception skips this line.
			var purgedCount = notificationIds.Count();
			while (_notificationCount.TryGetValue(tenantId, out var current) &&
			       !_notificationCount.TryUpdate(tenantId, current - purgedCount, current)) { }
			_logger.LogInformation("Completed purged of {0} notifications in {1} seconds for tenant {2}",
				notificationIds.Count(), (DateTime.UtcNow - context.StartedOn).TotalSeconds, tenantId);
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to perform notification purge: " + ex.Message);
		}
		finally
		{
			// The archive is flushed and closed even after a failure, so rows written before the
			// error stay in the file.
			if (store)
			{
				stream?.Flush();
				stream?.Close();
				file?.Close();
				file?.Dispose();
			}
		}
	}

	private static string CsvEscape(string value)
	{
		return value?.Replace("\"", "\"\"");
	}

	private async Task PurgeSnapshots(Guid tenantId, MainDatabaseContext db)
	{
		// The ids are cast to Guid? to match the nullable NotificationId column. Keys are read
		// before the rows are deleted, and these deletes run without a transaction.
		var notificationIds =
			(await _databaseOperations.QueryExpiredSnapshots((IDbConnection)db.Database.GetDbConnection())).Cast<Guid?>()
			.ToList();

		var snapshotKeys = await QuerySnapshotKeys(db, notificationIds);

		await db.CameraSnapshotMetadata.Where(e => e.Snapshot.NotificationId != null && notificationIds.Contains(e.Snapshot.NotificationId.Value)).ExecuteDeleteAsync();
		await db.CameraSnapshots.Where(e => e.NotificationId != null && notificationIds.Contains(e.NotificationId.Value)).ExecuteDeleteAsync();

		await DeleteSnapshots(tenantId, snapshotKeys);
	}

	/// <summary>
	/// A failure on one key is swallowed so that the remaining files are still deleted. Nothing
	/// reports which keys failed.
	/// </summary>
	public async Task DeleteSnapshots(Guid tenantId, List<SnapshotKey> snapshotKeys)
	{
		foreach (var key in snapshotKeys)
		{
			try
			{
				await _snapshotStorage.DeleteAsync(tenantId, key);
			}
			catch (Exception)
			{
				continue;
			}
		}
	}
	
	/// <summary>
	/// Builds one storage key for each matching snapshot row. The key is an intercom key when
	/// IntercomId is set, and a camera key otherwise.
	/// </summary>
	private static async Task<List<SnapshotKey>> QuerySnapshotKeys(MainDatabaseContext db, List<Guid?> notificationIds)
	{
		var tuples = await db.CameraSnapshots
			.Where(e => notificationIds.Contains(e.NotificationId))
			.Select(e => new { e.NotificationId, e.CameraId, e.IntercomId })
			.ToListAsync();

		return tuples
			.Select(e => e.IntercomId.HasValue ? SnapshotKey.ForNotificationIntercom(e.NotificationId, e.IntercomId!.Value) : SnapshotKey.ForNotificationCamera(e.NotificationId, e.CameraId))
			.ToList();
	}
}
