/*
 * Represents one connected alarm server. Login checks the presented id and encrypted secret
 * against the tenant's database record and records the attempt. On success it fills the session's
 * identity fields and marks the status entity, which it shares with the status tracker, as
 * connected. Each outcome raises a notification through CreateEvent, which builds the
 * notification, hands it to the notification processor and then fires the linked alarm-server
 * triggers. Close acts only on an authorized session, so it has no effect until a Login has
 * succeeded.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.ACE.Server;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Alarm.RENBELIX.SignalR
{
    public class RENBELIXSession : IDSCSession
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly PKICrypto _pkiCrypto;
        private readonly IStatusTracker _statusTracker;
        private readonly ITimeProvider _timeProvider;
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IDeviceFeatureCache _featureCache;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Set once in the constructor. Its ConnectionId is the key RENBELIXSessionStore uses for this
        /// session.
        /// </summary>
        public IDSCConnection Connection { get; private set; }
        public Guid TenantId { get; protected set; }
        public string Name { get; set; }
        public int RENBELIXServerId { get; protected set; }
        public int AlarmPanelId { get; protected set; }
        public int PartitionId { get; protected set; }
        public int CustomerId { get; protected set; }
        /// <summary>
        /// Becomes true only on Login's success path. It blocks repeat logins and gates Close.
        /// </summary>
        public bool Authorized { get; protected set; }
        /// <summary>
        /// Empty until Login copies the stored key. RENBELIXSessionStore looks sessions up by this
        /// value.
        /// </summary>
        public string PublicKey { get; set; } = string.Empty;
        public string TimeZone { get; set; }
        /// <summary>
        /// Null until Login succeeds. Close reads it only when Authorized is true, and both are set
        /// on the same success path.
        /// </summary>
        public AlarmServerStatusEntity Status { get; protected set; }

        public RENBELIXSession(IServiceScopeFactory serviceScopeFactory, PKICrypto pkiCrypto, IStatusTracker statusTracker, ITimeProvider timeProvider, ILinkingDataManager linkingDataManager, IDSCConnection connection, IDeviceFeatureCache featureCache, Guid tenantId)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _pkiCrypto = pkiCrypto;
            _statusTracker = statusTracker;
            _timeProvider = timeProvider;
            _linkingDataManager = linkingDataManager;
            _featureCache = featureCache;
            Connection = connection;
            TenantId = tenantId;
            // This scope lives as long as the session. CreateEvent resolves the notification
            // processor and the linking manager from it.
            _serviceProvider = serviceScopeFactory.CreateScope().ServiceProvider;
        }

        public async void Close()
        {
            if (Authorized)
            {
                // The status is set to Disconnected before OFFLINE is raised, so the state already
                // shows the drop when the notification goes out.
                Status.Connection = ServerConnectionStatus.Offline;

                await this.CreateEvent(
                    "ALARM_SERVER_STATUS", "OFFLINE");
            }
        }

        public async Task<RENBELIXLoginResult> Login(int renbelixServerId, string secret, string ipAddress)
        {
            try
            {
                // A second Login on the same session returns AlreadyLoggedIn without touching the
                // database.
                if (Authorized) return RENBELIXLoginResult.AlreadyLoggedIn;
                // Each attempt gets its own tenant database context, which is disposed when the
                // method ends.
                using var db = await GetDb();
                // A tenant database that cannot be located is reported the same way as an unknown
                // server.
                if (db == null) return RENBELIXLoginResult.RENBELIXServerNotFound;
                var alarmServer = await db.RENBELIXAlarmServers.FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == renbelixServerId);
                if (alarmServer == null) return RENBELIXLoginResult.RENBELIXServerNotFound;
                try
                {
                    // A secret that PKICrypto cannot decrypt counts as a failed login and returns
                    // InvalidAuthenticationKey, which is kept apart from a wrong secret.
                    secret = _pkiCrypto.Decrypt(secret);
                }
                catch (Exception)
                {
                    // A failed attempt records the caller's address and the time but leaves
                    // LastLogin unchanged. It then raises FAILED_LOGIN tied to the server id.
                    alarmServer.LastConnectionIP = ipAddress;
                    alarmServer.LastFailedLogin = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                    await this.CreateEvent(
                        "ALARM_SERVER_STATUS", "FAILED_LOGIN", e =>
                        {
                            e.Relationships[typeof(AlarmServer)] = renbelixServerId;
                        });
                    return RENBELIXLoginResult.InvalidAuthenticationKey;
                }
                // The decrypted value is compared as a plain string with the stored secret. A
                // mismatch follows the same record-and-notify path but returns InvalidPassword.
                if (alarmServer.Secret != secret)
                {
                    alarmServer.LastConnectionIP = ipAddress;
                    alarmServer.LastFailedLogin = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                    await this.CreateEvent(
                        "ALARM_SERVER_STATUS", "FAILED_LOGIN", e =>
                        {
                            e.Relationships[typeof(AlarmServer)] = renbelixServerId;
                        });
                    return RENBELIXLoginResult.InvalidPassword;
                }
                // The record is saved before any session state changes. If the save fails, the
                // session stays unauthorized and the call returns CriticalError.
                alarmServer.LastLogin = DateTime.UtcNow;
                alarmServer.LastConnection = DateTime.UtcNow;
                alarmServer.LastConnectionIP = ipAddress;
                alarmServer.LastFailedLogin = null;
                await db.SaveChangesAsync();
                // RENBELIXServerId must be set before the tracker call, because the factory lambda
                // below reads it.
                RENBELIXServerId = renbelixServerId;
                Authorized = true;
                PublicKey = alarmServer.PublicKey;
                Name = alarmServer.Name;
                TimeZone = alarmServer.TimeZone;
                // Gets the tracker's entity for this tenant and server, or builds one. A
                // reconnecting server gets the tracker's existing entity, whose connection time is
                // then overwritten.
                Status = (AlarmServerStatusEntity)_statusTracker.GetOrAdd(TenantId, StatusEntityCategory.AlarmServer, RENBELIXServerId,
                    id => new AlarmServerStatusEntity(TenantId, RENBELIXServerId, _timeProvider, _featureCache));
                Status.ConnectionTime = DateTime.UtcNow;
                Status.Connection = ServerConnectionStatus.Online;

                // ONLINE is raised only after the status shows Connected.
                await this.CreateEvent(
                    "ALARM_SERVER_STATUS", "ONLINE", e =>
                    {
                        e.Relationships[typeof(AlarmServer)] = renbelixServerId;
                    });
                return RENBELIXLoginResult.Ok;
            }
            catch (Exception)
            {
                // Any exception, from the database or from notification handling, becomes
                // CriticalError. An exception thrown after Authorized is set leaves the session
                // authorized.
                return RENBELIXLoginResult.CriticalError;
            }
        }

        /// <summary>
        /// Resolves the tenant database locator from a new scope and returns the context for this
        /// session's TenantId. Login treats a null result as RENBELIXServerNotFound.
        /// </summary>
        private async Task<MainDatabaseContext> GetDb()
        {
            var serviceProvider = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = serviceProvider.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            return await tenantDbLocator.LocateDatabase(TenantId);
        }

        public async Task<IProcessableNotification> CreateEvent(
            string stateId,
            string stateVal,
            Action<CreateNotificationContext> func = null)
        {
            // The notification carries both UTC and local time. Before a login succeeds
            // RENBELIXServerId is 0, so a FAILED_LOGIN notification names server 0 here and carries the
            // real id only through the relationship the caller adds.
            var builder = new CreateNotificationContext(CustomerId, PartitionId, DateTime.UtcNow, DateTime.Now, stateId)
                .WithStateVal(stateVal)
                .AddAlarmServer(RENBELIXServerId);
            // The callback runs before Finalize, so changes it makes, such as Relationships, are
            // included.
            func?.Invoke(builder);
            var processor = _serviceProvider.GetRequiredService<INotificationProcessor>();
            var processable = builder.Finalize();
            // Processing finishes before any trigger fires, so linked actions receive a
            // notification that has already been processed.
            await processor.Process(TenantId, processable);
            var linkingManager = _serviceProvider
                .GetRequiredService<ILinkingManager>();
            var notificationType = processable.NotificationType;
            // Only ALARM_SERVER_STATUS notifications fire alarm-server triggers. Any other state
            // id is processed and returned without linking.
            if (notificationType == "ALARM_SERVER_STATUS")
                await linkingManager.TriggerAlarmServers(this, processable.NotificationValue == "ONLINE" ? AlarmServerTriggers.Online : AlarmServerTriggers.Offline, processable);
            return processable;
        }
    }
}
