/*
 * Queues processed notifications and writes each one to its tenant's database. Execute admits only
 * notifications whose "database" rule results hold a non-deny "_system" rule, and posts them to an
 * in-memory buffer. Init starts one background loop, ConsumeAsync, which takes items off the
 * buffer one at a time and passes them to ProcessItem. ProcessItem inserts the main record, then
 * the optional link rows, the acknowledgement alert and the camera motion rows, and completes
 * OnSaved with the new id. Shutdown stops intake, and the loop ends once the buffer is empty.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Common;
using ProtectorNet.Notifications.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace ProtectorNet.Notifications
{
	/// <summary>
	/// Runs a single consumer, so saves happen one after another in the order they were posted.
	/// </summary>
	public class NCEDatabaseSink : INotificationSink
	{
		readonly IDatabaseOperations _dbOperations;
		readonly ILogger<NCEDatabaseSink> _log;
		readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
		readonly IServiceScopeFactory _serviceFactory;
		readonly ITimeProvider _timeProvider;
		/// <summary>
		/// Holds accepted notifications until the consumer receives them; QueueDepth reports how
		/// many are still waiting.
		/// </summary>
		readonly BufferBlock<ProcessedNotification> _buffer = new BufferBlock<ProcessedNotification>();

		/// <summary>
		/// Maps tenant id to rule id to the record id of a motion start that has not yet been
		/// closed. This lives in memory only, so open starts are not kept across a process restart.
		/// </summary>
		readonly ConcurrentDictionary<Guid, ConcurrentDictionary<int, long>> _motionMapping = new ConcurrentDictionary<Guid, ConcurrentDictionary<int, long>>();

		readonly NotificationPurger _notificationPurger;
		/// <summary>
		/// Set by Shutdown. After that, Execute rejects new items.
		/// </summary>
		bool _blockAdd;

		public NCEDatabaseSink(IMultiTenantConfigurationManager multiTenantConfigurationManager, IServiceScopeFactory serviceFactory, ILogger<NCEDatabaseSink> log, IDatabaseOperations dbOperations, ITimeProvider timeProvider, NotificationPurger notificationPurger)
		{
			_serviceFactory = serviceFactory;
			_log = log;
			this._timeProvider = timeProvider;
			this._multiTenantConfigurationManager = multiTenantConfigurationManager;
			this._dbOperations = dbOperations;
			this._notificationPurger = notificationPurger;

			Disabled = false;
		}

		/// <summary>
		/// Also used as the key into each notification's rule results.
		/// </summary>
		public string SinkType => "database";
		public bool Disabled { get; private set; }
		public bool IsInitialized { get; private set; }
		public int QueueDepth => _buffer.Count;

		public int Priority => 1;

		/// <summary>
		/// Expects the rule results to contain an entry for "database"; otherwise the dictionary
		/// indexer throws. A rejected or null notification gives a false result, and nothing is
		/// queued.
		/// </summary>
		public Task Execute(ProcessedNotification notification)
		{
			if (_blockAdd || notification is null)
				return Task.FromResult(false);

			Dictionary<string, RuleResult> results = notification.RuleResults.Results[SinkType];

			if (!results.Any(e => e.Key == "_system" && !e.Value.IsDenyRule))
				return Task.FromResult(false);

			_buffer.Post(notification);

			return Task.FromResult(true);
		}

		/// <summary>
		/// Starts ConsumeAsync without awaiting it; the loop runs for the life of the sink. A
		/// second call throws.
		/// </summary>
		public Task Init()
		{
			if (IsInitialized)
				throw new Exception("Database sink already initialized");

			var worker = ConsumeAsync(_buffer);

			IsInitialized = true;

			return Task.FromResult(true);
		}

		/// <summary>
		/// Completing the buffer lets OutputAvailableAsync report false once the buffer is
		/// drained, which ends the consumer loop.
		/// </summary>
		public Task Shutdown(bool finishWork)
		{
			IsInitialized = false;
			Disabled = true;
			_blockAdd = true;

			_buffer.Complete();
			
			return Task.FromResult(true);
		}

		/// <summary>
		/// Each item gets its own service scope, so the tenant database locator and the context it
		/// returns are disposed when the item finishes.
		/// </summary>
		async Task<bool> ProcessItem(ProcessedNotification msg)
		{
			var factory = _serviceFactory;

			// Every field written below is read from this cast; the StoredOn assigned through
			// msg.Notification is the same object, so it is visible here.
			var storedNot = msg.Notification as StoredNotification;

			using (var scope = factory.CreateScope())
			{
				var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

				using (var db = await dbLocator.LocateDatabase(msg.TenantId))
				{
					_notificationPurger.OnNotification(msg.TenantId);

					msg.Notification.StoredOn = _timeProvider.UtcNow();

					// A missing, zero or negative retention period leaves expires null. For
					// example, a notification that occurred on day D with a 10-day retention gets
					// expires = D + 10 days.
					DateTime? expires = null;

					// Calculate when the notification will actually expire
					if (msg.RuleResults.Results[SinkType]["_system"].RetentionPeriod is int retentionPeriod &&
						retentionPeriod > 0 &&
						!expires.HasValue)
					{
						expires = msg.Notification.OccuredOnUTC.AddDays(retentionPeriod);
					}

					// The returned record id is the key for every later link row, the alert row
					// and the motion pairing.
					long recordId = await _dbOperations.InsertStoredNotification(
						db.Database.GetDbConnection(),
						storedNot.UtcTime,
						storedNot.LocalTime,
						expires,
						storedNot.StoredOn,
						storedNot.StateType,
						storedNot.StateVal,
						storedNot.PartitionId,
						storedNot.CustomerId,
						storedNot.RequiresAck,
						storedNot.UniqueId.Value
						);

					// The snapshot flag is true when the notification metadata contains
					// "snapshot"; the same test is used for the plain camera link further down.
					if (storedNot.CameraNotificationAssociation?.CameraAssociationDevice != null)
						await _dbOperations.InsertCameraNotification(db.Database.GetDbConnection(), recordId, storedNot.CameraNotificationAssociation.CameraAssociationDevice, storedNot.CameraNotificationAssociation.CameraAssociationTime, storedNot.Metadata.Contains("snapshot"));
					if (storedNot.DoorNotification != null)
						await _dbOperations.InsertDoorNotification(db.Database.GetDbConnection(), recordId, storedNot.DoorNotification.DoorId);
					if (storedNot.PanelNotification != null)
						await _dbOperations.InsertPanelNotification(db.Database.GetDbConnection(), recordId, storedNot.PanelNotification.PanelId);
					if (storedNot.FloorNotification != null)
						await _dbOperations.InsertFloorNotification(db.Database.GetDbConnection(), recordId, storedNot.FloorNotification.FloorId);
					if (storedNot.ElevatorNotification != null)
						await _dbOperations.InsertElevatorNotification(db.Database.GetDbConnection(), recordId, storedNot.ElevatorNotification.ElevatorId);
					if (storedNot.InputNotification != null)
						await _dbOperations.InsertInputNotification(db.Database.GetDbConnection(), recordId, storedNot.InputNotification.InputId);
					if (storedNot.OutputNotification != null)
						await _dbOperations.InsertOutputNotification(db.Database.GetDbConnection(), recordId, storedNot.OutputNotification.OutputId);
					if (storedNot.ActionPlanNotification != null)
						await _dbOperations.InsertActionPlanNotification(db.Database.GetDbConnection(), recordId, storedNot.ActionPlanNotification.ActionPlanId);
					if (storedNot.CardNotification != null)
						await _dbOperations.InsertCardNotification(db.Database.GetDbConnection(), recordId, storedNot.CardNotification.CardId);
					if (storedNot.ReaderNotification != null)
						await _dbOperations.InsertReaderNotification(db.Database.GetDbConnection(), recordId, storedNot.ReaderNotification.ReaderId);
					if (storedNot.UserNotification != null)
						await _dbOperations.InsertUserNotification(db.Database.GetDbConnection(), recordId, storedNot.UserNotification.UserId);
					if (storedNot.MessageNotification != null)
						await _dbOperations.InsertMessageNotification(db.Database.GetDbConnection(), recordId, storedNot.MessageNotification.Message);
					if (storedNot.AreaNotification != null)
						await _dbOperations.InsertAreaNotification(db.Database.GetDbConnection(), recordId, storedNot.AreaNotification.AreaId);
					if (storedNot.AlarmPanelNotification != null)
						await _dbOperations.InsertAlarmPanelNotification(db.Database.GetDbConnection(), recordId, storedNot.AlarmPanelNotification.AlarmPanelId);
					if (storedNot.AlarmServerNotification != null)
						await _dbOperations.InsertAlarmServerNotification(db.Database.GetDbConnection(), recordId, storedNot.AlarmServerNotification.AlarmServerId);
					if (storedNot.AlarmPartitionNotification != null)
						await _dbOperations.InsertAlarmPartitionNotification(db.Database.GetDbConnection(), recordId, storedNot.AlarmPartitionNotification.AlarmPartitionId);
					if (storedNot.AlarmZoneNotification != null)
						await _dbOperations.InsertAlarmZoneNotification(db.Database.GetDbConnection(), recordId, storedNot.AlarmZoneNotification.AlarmZoneId);
					if (storedNot.CameraNotification != null)
						await _dbOperations.InsertCameraNotification(db.Database.GetDbConnection(), recordId, storedNot.CameraNotification.CameraId, storedNot.Metadata.Contains("snapshot"));
					if (storedNot.CameraIntegratorNotification != null)
						await _dbOperations.InsertCameraIntegratorNotification(db.Database.GetDbConnection(), recordId, storedNot.CameraIntegratorNotification.CameraIntegratorId);
					// From here on, a link row is only written when the id is positive, or, for
					// calls, not an empty Guid.
					if (storedNot.CameraProfileNotification != null && storedNot.CameraProfileNotification.CameraProfileId > 0)
						await _dbOperations.InsertCameraProfileNotification(db.Database.GetDbConnection(), recordId, storedNot.CameraProfileNotification.CameraProfileId);
					if (storedNot.RecordingStorageNotification != null && storedNot.RecordingStorageNotification.RecordingStorageId > 0)
						await _dbOperations.InsertRecordingStorageNotification(db.Database.GetDbConnection(), recordId, storedNot.RecordingStorageNotification.RecordingStorageId);
					if (storedNot.IntercomNotification != null && storedNot.IntercomNotification.IntercomId > 0)
						await _dbOperations.InsertIntercomNotification(db.Database.GetDbConnection(), recordId, storedNot.IntercomNotification.IntercomId);
					if (storedNot.ApartmentNotification != null && storedNot.ApartmentNotification.ApartmentId > 0)
						await _dbOperations.InsertApartmentNotification(db.Database.GetDbConnection(), recordId, storedNot.ApartmentNotification.ApartmentId);
					if (storedNot.AdministratorNotification != null && storedNot.AdministratorNotification.AdministratorId > 0)
						await _dbOperations.InsertAdministratorNotification(db.Database.GetDbConnection(), recordId, storedNot.AdministratorNotification.AdministratorId);
					if (storedNot.CallNotification != null && storedNot.CallNotification.CallId != Guid.Empty)
						await _dbOperations.InsertCallNotification(db.Database.GetDbConnection(), recordId, storedNot.CallNotification.CallId);

					// The alert expiry is counted from the notification's UtcTime, not from
					// OccuredOnUTC. A null ExpiryTime on the rule stores no expiry.
					if (storedNot.RequiresAck && msg.AlertRule != null)
					{
						DateTime? expiresOn = null;

						if (msg.AlertRule.ExpiryTime.HasValue)
							expiresOn = storedNot.UtcTime.Add(msg.AlertRule.ExpiryTime.Value);

						await _dbOperations.InsertAlertNotification(
							db.Database.GetDbConnection(),
							recordId, msg.AlertRule,
							expiresOn);
					}

					// StateVal must have exactly three colon-separated parts, with a numeric rule
					// id in the middle. For example, "ON:7:x" records this recordId under rule 7
					// for the tenant and inserts a motion row. A later non-"ON" value such as
					// "OFF:7:x" removes that entry and updates the earlier record instead of the
					// new one.
					if (storedNot.StateType == "CAMERA_MOTION_STATUS")
					{
						string[] split = storedNot.StateVal.Split(":");

						if (split.Length == 3)
						{
							if (int.TryParse(split[1], out int ruleId))
							{
								ConcurrentDictionary<int, long> mapping = _motionMapping.GetOrAdd(msg.TenantId, new ConcurrentDictionary<int, long>());

								if (split[0] == "ON")
								{
									// TryAdd keeps the first open start if a second "ON" arrives
									// for the same rule before it is closed.
									mapping.TryAdd(ruleId, recordId);

									await _dbOperations.InsertCameraMotionNotification(db.Database.GetDbConnection(), recordId, int.Parse(split[1]), split[2]);
								}
								else
								{
									// A stop with no matching open start writes nothing.
									if (mapping.TryRemove(ruleId, out long notId))
										await _dbOperations.UpdateCameraMotionNotification(db.Database.GetDbConnection(), notId, int.Parse(split[1]), split[2]);
								}
							}
						}
					}

					msg.Notification.Id = recordId;

					// TrySetResult does not throw if the result was already set. If an insert
					// fails, this line is not reached, and ConsumeAsync logs the exception and
					// sets it on OnSaved.
					msg.OnSaved.TrySetResult(recordId);
				}
			}

			return true;
		}

		/// <summary>
		/// Catches and logs each item's failure, so one bad notification does not stop the loop.
		/// The loop keeps waiting for work until Shutdown completes the buffer; after that, it
		/// drains whatever output is still available and then returns.
		/// </summary>
		private async Task<ISourceBlock<ProcessedNotification>> ConsumeAsync(ISourceBlock<ProcessedNotification> source)
		{
			while (await source.OutputAvailableAsync())
			{
				ProcessedNotification msg = await source.ReceiveAsync();

				try
				{
					await ProcessItem(msg);
				}
				catch (Exception ex)
				{
					_log.LogError(ex, $"Error saving notification: {ex.Message}");
					msg.OnSaved.TrySetException(ex);
				}

			}

			return source;
		}
	}
}
