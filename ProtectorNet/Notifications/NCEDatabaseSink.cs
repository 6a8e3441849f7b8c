/*
 * Queues accepted notifications in an in-memory dataflow buffer and writes them one at a time to
 * each tenant's database on a background loop. Execute filters and enqueues, Init starts the
 * consumer loop, and Shutdown completes the buffer so the loop drains what is already queued and
 * then ends. For each item, ProcessItem finds the tenant database in a fresh DI scope and inserts
 * the base notification row. It then inserts association rows keyed by the returned id. For
 * notifications that need acknowledgement, it also adds an alert row and hands the notification to
 * the post-processor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database.Options;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.Notifications.Helpers;

namespace ProtectorNet.Notifications
{
    public class NCEDatabaseSink : INotificationSink
    {
        private readonly IDatabaseOperations _dbOperations;
        private readonly ILogger<NCEDatabaseSink> _log;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly IServiceScopeFactory _serviceFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly IPostProcessor _postProcessor;
        private readonly NotificationPurger _notificationPurger;
        /// <summary>
        /// Set by Shutdown; once true, Execute rejects every later notification without touching
        /// the buffer.
        /// </summary>
        private bool _blockAdd;

        /// <summary>
        /// Unbounded queue between Execute as producer and ConsumeAsync as its single consumer; its
        /// Count is what QueueDepth reports.
        /// </summary>
        private readonly BufferBlock<NotificationWrapper> _buffer = new BufferBlock<NotificationWrapper>();

        public NCEDatabaseSink(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IServiceScopeFactory serviceFactory, ILogger<NCEDatabaseSink> log, IDatabaseOperations dbOperations, ITimeProvider timeProvider, IPostProcessor postProcessor, NotificationPurger notificationPurger)
        {
            _serviceFactory = serviceFactory;
            _log = log;
            _timeProvider = timeProvider;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbOperations = dbOperations;
            _postProcessor = postProcessor;
            _notificationPurger = notificationPurger;

            Disabled = false;

            
        }
        
        public string SinkType => "Database";

        public bool Disabled { get; private set; }
        public bool IsInitialized { get; private set; }
        public int QueueDepth => _buffer.Count;
        public int Priority => 1;

        public Task Execute(Guid tenantId, IProcessableNotification notification, IReadOnlyDictionary<string, RuleResult> ruleResults,
            IReadOnlyDictionary<string, IEnumerable<string>> metadataResults, string context = null, IAlertRule alertRule = null)
        {
            // A notification is accepted only if ruleResults holds a "_system" entry that is not a
            // deny rule; otherwise the returned task carries false and nothing is queued.
            if (_blockAdd ||
                notification is null ||
                !ruleResults.Any(e => e.Key == "_system" && !e.Value.IsDenyRule))
                return Task.FromResult(false);

            // The "_system" entry's retention period travels with the item so expiry can be worked
            // out when it is stored.
            _buffer.Post(
                new NotificationWrapper
                {
                    Notification = notification,
                    TenantId = tenantId,
                    AlertRule = alertRule,
                    MetadataResults = metadataResults,
                    RetentionPeriod = ruleResults["_system"].RetentionPeriod
                });

            return Task.FromResult(true);
        }

        public Task Init()
        {
            // A second Init would start a second consumer on the same buffer, so it throws
            // instead.
            if (IsInitialized)
                throw new Exception("Database sink already initialized");

            // Starts the consumer loop without waiting for it; the loop keeps running in the
            // background until the buffer is completed and empty.
            var identity = ConsumeAsync(_buffer);

            IsInitialized = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Complete stops the buffer from taking further items, so OutputAvailableAsync turns
        /// false once the queued items are drained and the loop ends.
        /// </summary>
        public Task Shutdown(bool finishWork)
        {
            // Together these make Execute return false from now on, and completing the buffer lets
            // the consumer loop finish.
            IsInitialized = false;
            Disabled = true;
            _blockAdd = true;
            _buffer.Complete();

            return Task.FromResult(true);
        }

        private async Task<bool> ProcessItem(NotificationWrapper msg)
        {
            // conver from base class to storednotification which stores domain specific info
            var storedNot = msg.Notification as StoredNotification;

            // Each item gets its own scope, so the tenant database context resolved here is
            // disposed when the item finishes.
            using (var scope = _serviceFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(msg.TenantId);
                _notificationPurger.OnNotification(msg.TenantId);

                // StoredOn is stamped with the provider's current UTC time before the base row is
                // inserted, and that value is passed to the insert.
                msg.Notification.StoredOn = _timeProvider.UtcNow();
                DateTime? expires = null;
                // Expiry is counted from when the notification occurred, not when it is stored:
                // with a retention of 30, a notification that occurred at noon expires at noon 30
                // days later; null, zero or negative retention leaves expires null.
                if (msg.RetentionPeriod.HasValue && msg.RetentionPeriod > 0)
                {
                    expires = expires ?? msg.Notification.OccuredOnUTC.AddDays(msg.RetentionPeriod.Value);
                }

                // The base row has to go in first because its returned id keys every association
                // and alert row below; all inserts use the same connection from this scope's
                // context.
                var recordId =
                    await _dbOperations.InsertStoredNotification(db.Database.GetDbConnection(),
                       storedNot.UtcTime, storedNot.LocalTime, expires, storedNot.StoredOn, storedNot.StateType, storedNot.StateVal, storedNot.PartitionId, storedNot.CustomerId, storedNot.RequiresAck);
                       
                // Add associations
                if (storedNot.CameraNotificationAssociation?.CameraAssociationDevice != null)
                    await _dbOperations.InsertCameraNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.CameraNotificationAssociation.CameraAssociationDevice,
                        storedNot.CameraNotificationAssociation.CameraAssociationTime);

                // Each association is optional and independent, so one notification can get
                // several association rows, each written only when its part is present.
                if (storedNot.DoorNotification != null)
                    await _dbOperations.InsertDoorNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.DoorNotification.DoorId);

                if (storedNot.PanelNotification != null)
                    await _dbOperations.InsertPanelNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.PanelNotification.PanelId);

                if (storedNot.FloorNotification != null)
                    await _dbOperations.InsertFloorNotification(db.Database.GetDbConnection(), recordId,
                            storedNot.FloorNotification.FloorId);

                if (storedNot.ElevatorNotification != null)
                    await _dbOperations.InsertElevatorNotification(db.Database.GetDbConnection(), recordId, 
                        storedNot.ElevatorNotification.ElevatorId);

                if (storedNot.InputNotification != null)
                    await _dbOperations.InsertInputNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.InputNotification.InputId);

                if (storedNot.OutputNotification != null)
                    await _dbOperations.InsertOutputNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.OutputNotification.OutputId);

                if (storedNot.ActionPlanNotification != null)
                    await _dbOperations.InsertActionPlanNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.ActionPlanNotification.ActionPlanId);

                if (storedNot.CardNotification != null)
                    await _dbOperations.InsertCardNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.CardNotification.CardId);

                if (storedNot.ReaderNotification != null)
                    await _dbOperations.InsertReaderNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.ReaderNotification.ReaderId);
                
                if (storedNot.UserNotification != null)
                    await _dbOperations.InsertUserNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.UserNotification.UserId);

                // Unlike the other associations, this one stores the message text rather than an
                // id.
                if (storedNot.MessageNotification != null)
                    await _dbOperations.InsertMessageNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.MessageNotification.Message);
                
                if (storedNot.AreaNotification != null)
                    await _dbOperations.InsertAreaNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.AreaNotification.AreaId);
                
                if (storedNot.AlarmPartitionNotification != null)
                    await _dbOperations.InsertAlarmPartitionNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.AlarmPartitionNotification.AlarmPartitionId);
                
                if (storedNot.AlarmZoneNotification != null)
                    await _dbOperations.InsertAlarmZoneNotification(db.Database.GetDbConnection(), recordId,
                        storedNot.AlarmZoneNotification.AlarmZoneId);

                // Alert rows and post-processing happen only when the notification requires
                // acknowledgement and an alert rule was passed to Execute.
                if (storedNot.RequiresAck && msg.AlertRule != null)
                {
                    DateTime? expiresOn = null;
                    // Alert expiry is measured from the notification's UtcTime: an ExpiryTime of
                    // two hours on a notification at 08:00 UTC gives 10:00 UTC; without an
                    // ExpiryTime, expiresOn stays null.
                    if (msg.AlertRule.ExpiryTime.HasValue)
                    {
                        expiresOn = expiresOn ?? storedNot.UtcTime.Add(msg.AlertRule.ExpiryTime.Value);
                    }

                    // if alert
                    await _dbOperations.InsertAlertNotification(db.Database.GetDbConnection(), recordId, msg.AlertRule, expiresOn);

                    // we want to override this if worked on db, because it should have an "Id" after db insert.
                    msg.Notification.Id = recordId;
                    // Called only after every insert for this item has finished, while the scope
                    // is still open.
                    _postProcessor.Process(msg.TenantId, msg.Notification, msg.MetadataResults, msg.AlertRule);
                }
            };

            // Failures surface as exceptions that ConsumeAsync logs, so reaching this line means
            // every insert completed.
            return true;
        }

        private async Task<ISourceBlock<NotificationWrapper>> ConsumeAsync(ISourceBlock<NotificationWrapper> source)
        {
            // OutputAvailableAsync waits for the next item and returns false only once the buffer
            // is completed and empty, which ends the loop.
            while (await source.OutputAvailableAsync())
            {
                var msg = await source.ReceiveAsync();

                // Catching per item keeps one failed save from stopping the consumer; the failed
                // item is logged and not retried.
                try
                {
                    await ProcessItem(msg);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error saving notification");
                }
            }

            // Reached only after Shutdown completes the buffer and the queue has drained.
            return source;
        }

        /// <summary>
        /// Carries one queued notification with its tenant and the Execute arguments that
        /// ProcessItem needs later.
        /// </summary>
        private struct NotificationWrapper
        {
            public Guid TenantId { get; set; }
            public IProcessableNotification Notification { get; set; }
            public IAlertRule AlertRule { get; set; }
            public IReadOnlyDictionary<string, IEnumerable<string>> MetadataResults { get; set; }
            /// <summary>
            /// Days of retention copied from the "_system" rule result; ProcessItem turns it into
            /// an expiry date.
            /// </summary>
            public int? RetentionPeriod { get; set; }
        }
    }
}
