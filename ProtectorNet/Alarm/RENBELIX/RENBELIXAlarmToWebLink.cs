/*
 * Bridges alarm panel integrations and the web side of a multi-tenant service. Connection and
 * keypad messages go straight to SignalR groups named by tenant, partition, customer or panel.
 * Arm, disarm and bypass triggers are resolved against the tenant database and handed to the
 * linking manager; partition triggers are also sent as alarm commands to the door controllers that
 * own the partition's doors. Panel, partition and zone reports are folded into a shared status
 * tree in the status tracker, with the panel entity created first and the partition and zone
 * entities hung under it. Alarm events become notifications tied to their panel, partition and
 * zone.
 */
using ProtectorNet.Alarm.Abstract.RENBELIXInterfaces;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Alarm.RENBELIX;
using ProtectorNet.Alarm.RENBELIX.SignalR;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.CacheTools;

namespace ProtectorNet.Alarm.RENBELIX
{
    /// <summary>
    /// Every trigger method opens its own tenant database context and disposes it before returning,
    /// so no database state is kept between calls.
    /// </summary>
    public class RENBELIXAlarmToWebLink : IAlarmToWebLink
    {
        private readonly IStatusTracker _statusTracker;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly IHubContext<NotificationHub> _notificationHub;
        private readonly ILinkingManager _linkingManager;
        private readonly ITimeProvider _timeProvider;
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Gives the live controller session for a controller MAC address, so a partition trigger
        /// reaches only controllers that are currently connected.
        /// </summary>
        private readonly IPanelStateManager _panelStateManager;
        private readonly IDeviceFeatureCache _featureCache;
        private readonly ILogger<RENBELIXAlarmToWebLink> _logger;
        private readonly RENBELIXSessionStore _renbelixSessionStore;
        private readonly IMultiTenantConfigurationManager _mtfConfig;
        protected readonly IHttpContextAccessor _httpContextAccessor;
        protected readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly ITenantCacheClient _tenantCache;
        public RENBELIXAlarmToWebLink(IStatusTracker statusTracker, IHubContext<NotificationHub> notificationHub, INotificationProcessor notificationProcessor, ILinkingManager linkingManager, ITimeProvider timeProvider, ITenantDatabaseLocator dbLocator, IPanelStateManager panelStateManager, IDeviceFeatureCache featureCache, ILogger<RENBELIXAlarmToWebLink> logger
            , RENBELIXSessionStore renbeLixSessionStore, IMultiTenantConfigurationManager mtfConfig, IHttpContextAccessor httpContextAccessor, ITenantDatabaseLocator tenantDatabaseLocator, ITenantCacheClient tenantCacheClient)
        {
            _statusTracker = statusTracker;
            _notificationHub = notificationHub;
            _notificationProcessor = notificationProcessor;
            _linkingManager = linkingManager;
            _timeProvider = timeProvider;
            _dbLocator = dbLocator;
            _panelStateManager = panelStateManager;
            _featureCache = featureCache;
            _logger = logger;
            _renbelixSessionStore = renbeLixSessionStore;
            _mtfConfig = mtfConfig;
            _httpContextAccessor = httpContextAccessor;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _tenantCache = tenantCacheClient;
        }
        public async Task PanelConnected(Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId)
        {
            // Group names share this prefix, so tenant T, partition 4 and customer 9 give the
            // groups "tenant::T::partition::4" and "tenant::T::customer::9".
            var tenantPrefix = $"tenant::{tenantId}::";
            // One SendAsync reaches both groups, so a browser that has joined both gets the
            // message through the groups call itself.
            await _notificationHub.Clients.Groups(new List<string> { $"{tenantPrefix}partition::{partitionId}", $"{tenantPrefix}customer::{customerId}" })
                .SendAsync("alarm-connected", integrationId, alarmPanelId);
        }
        public async Task PanelDisconnected(Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            await _notificationHub.Clients.Groups(new List<string> { $"{tenantPrefix}partition::{partitionId}", $"{tenantPrefix}customer::{customerId}" })
                .SendAsync("alarm-disconnected", integrationId, alarmPanelId);
        }
        public async Task UpdateKeypadText(Guid tenantId, int alarmPanelId, string keypadText)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            // Keypad text goes only to browsers that joined this panel's virtual keypad group, not
            // to the partition or customer groups.
            await _notificationHub.Clients.Groups(new List<string> { $"{tenantPrefix}virtualKeypad::{alarmPanelId}" }).SendAsync("keypad-displaying", keypadText, alarmPanelId);
        }
        public async Task TriggerAlarmPanel(Guid tenantId, int alarmPanelId, AlarmPanelTriggers trigger)
        {
            using (var db = await _dbLocator.LocateDatabase(tenantId))
            {
                // Site is loaded here because the linking manager needs the site's customer and
                // partition, and soft-deleted panels are skipped.
                var alarmPanel = await db.AlarmPanels.Include(e => e.Site).FilterSoftDeleted().Where(e => e.Id == alarmPanelId).FirstOrDefaultAsync();
                // An unknown or soft-deleted panel is ignored without an error.
                if (alarmPanel is null)
                    return;
                await _linkingManager.TriggerAlarmPanel(tenantId, alarmPanel.Site.CustomerId,
                    alarmPanel.Site.PartitionId, alarmPanel.Site, alarmPanel, trigger);
            }
        }

        public async Task TriggerAlarmPartition(Guid tenantId, int alarmPanelId, int partitionIndex, AlarmPartitionTriggers trigger, AlarmSource[] sources, string user)
        {
            try
            {
                using (var db = await _dbLocator.LocateDatabase(tenantId))
                {
                    // Partitions are found by the panel's own index (SystemIndex) within one
                    // panel, not by database id. Doors and their parent controllers are loaded so
                    // that commands can be addressed below.
                    var alarmPartition = await db.AlarmPartitions.Include(e => e.AlarmPanel).ThenInclude(e => e.Site).Include(e => e.Doors).ThenInclude(e => e.ParentPanel).FilterSoftDeleted().Where(e => e.SystemIndex == partitionIndex && e.AlarmPanelId == alarmPanelId).FirstOrDefaultAsync();
                    if (alarmPartition is null)
                        return;
                    var site = alarmPartition.AlarmPanel.Site;
                    await _linkingManager.TriggerAlarmPartition(tenantId, site.CustomerId, site.PartitionId,
                        site, alarmPartition, trigger, sources, user);
                    // Grouping by parent controller sends one alarm command per controller,
                    // covering all of that controller's doors at once.
                    var panelMapping = alarmPartition.Doors.GroupBy(d => d.ParentPanel).ToDictionary(e => e.Key, e => e.ToList());
                    foreach (var panelGroup in panelMapping)
                    {
                        // Engage-Gateway controllers get no alarm command here.
                        if (panelGroup.Key.PanelModel == "Engage-Gateway")
                            continue;
                        // A controller with no live session is skipped, and the loop goes on to
                        // the rest.
                        var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, panelGroup.Key.PanelMacAddress);
                        if (panel is null)
                            continue;
                        // Builds a bitmask of door slots on this controller: doors at IndexOnPanel
                        // 0 and 2 give 1 + 4 = 5. Entries whose DoorType is not Managed add no bit.
                        int doorFlagVal = 0;
                        foreach (var door in panelGroup.Value)
                        {
                            if (door.DoorType != DoorType.Managed)
                                continue;
                            doorFlagVal += (1 << door.IndexOnPanel.Value);
                        }
                        // Every trigger other than Disarm is sent as armed. The command still
                        // goes out when the mask is 0, for example when a controller holds no
                        // entries of type Managed.
                        await panel.Send(new ProtectorNet.Controllers.Gen1.CommServer.Commands.IxroViamand((uint)panelGroup.Key.Id, trigger != AlarmPartitionTriggers.Disarm, (DoorFlag)doorFlagVal));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to trigger Alarm Partition Index:{partitionIndex} {Message}", partitionIndex, ex.Message);
                _logger.LogError(ex.StackTrace);
            }
        }
        public async Task TriggerAlarmZone(Guid tenantId, int alarmPanelId, int zoneIndex, AlarmZoneTriggers trigger, AlarmSource[] sources)
        {
            using (var db = await _dbLocator.LocateDatabase(tenantId))
            {
                // Zones, like partitions, are matched by the panel-local SystemIndex together with
                // the panel id.
                var alarmZone = await db.AlarmZones
                    .Include(e => e.AlarmPanel).ThenInclude(e => e.Site)
                    .FilterSoftDeleted().Where(e => e.SystemIndex == zoneIndex && e.AlarmPanelId == alarmPanelId)
                    .FirstOrDefaultAsync();
                if (alarmZone is null)
                    return;
                await _linkingManager.TriggerAlarmZone(tenantId, alarmZone.AlarmPanel.Site.CustomerId,
                    alarmZone.AlarmPanel.Site.PartitionId, alarmZone.AlarmPanel.Site, alarmZone, trigger, sources);
            }
        }
        public async Task UpdatePanelStatus(Guid tenantId, int alarmPanelId, int partitionId, string integrationId, Dictionary<string, string> state)
        {
            // The panel entity is keyed by tenant, the AlarmPanel category and panel id. The
            // factory builds a RENBELIX-typed entity that the tracker adds when the key is
            // absent.
            var status = this._statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, (e) => new ProtectorNet.Alarm.Abstract.Status.AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));
            // Each key/value pair in the report is applied on its own, so keys that are missing
            // from the report keep their earlier values.
            foreach (var stat in state)
                status.UpdateState(stat.Key, stat.Value);
        }
        public async Task<bool> UpdatePartitionStatus(Guid tenantId, int alarmPanelId, int partitionId, string integrationId, int partitionIndex, Dictionary<string, string> state)
        {
            var status = this._statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, (e) => new ProtectorNet.Alarm.Abstract.Status.AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));
            bool didUpdate = false;
            // The partition entity is a child of the panel entity, keyed by partitionIndex, so the
            // panel is created first when a partition report arrives before any panel report.
            var partitionStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmPartition, partitionIndex, AlarmPanelType.RENBELIX.ToString());
            // Every pair is applied, and the result is true if at least one UpdateState call
            // returned true.
            foreach (var stat in state)
                if (partitionStatus.UpdateState(stat.Key, stat.Value))
                    didUpdate = true;
            return didUpdate;
        }
        public async Task UpdateZoneStatus(Guid tenantId, int alarmPanelId, int partitionId, string integrationId, int zoneIndex, Dictionary<string, string> state)
        {
            var status = this._statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, (e) => new ProtectorNet.Alarm.Abstract.Status.AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));
            // Despite its name, partitionStatus holds the zone child, keyed by zoneIndex under the
            // AlarmZone category.
            var partitionStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmZone, zoneIndex, AlarmPanelType.RENBELIX.ToString());
            foreach (var stat in state)
                partitionStatus.UpdateState(stat.Key, stat.Value);
        }
        /// <summary>
        /// Only the tenant, HCPartitionId, customer and message reach notification handling;
        /// HCPartitionId is used as the notification partition.
        /// </summary>
        public async Task ProcessEvent(Guid Id, Guid TenantId, DateTime EventTime, int HCPartitionId, string IntegrationId, int AlarmPanelId, int CustomerId, string MessageType, AlarmEvent Message)
        {
            await ProcessNotification(TenantId, HCPartitionId, CustomerId, Message);
        }
        public async Task<IDSCAlarmPanel?> GetAlarmPanel(string integrationId)
        {
            // The tenant comes from the current HTTP request's host, not from an argument, so this
            // needs an active request.
            using (var db = await this.GetDb())
            {
                if (db is null)
                    return null;
                var panel = db.RENBELIXAlarmPanels.Include(e => e.Site).Where(p => p.IntegrationId == integrationId).FirstOrDefault();
                if (panel == null)
                    return null;

                return null;
            }
        }
        #region Helpers
        private Guid GetTenantId()
        {
            // In single-tenant mode every caller maps to Guid.Empty, and the request is not
            // inspected.
            if (_mtfConfig.MultiTenantMode == false)
                return Guid.Empty;
            var url = new Uri(_httpContextAccessor.HttpContext.Request.GetDisplayUrl());
            // The subdomain is the host up to its first dot: a host whose first dot is at position
            // 5 gives its first five characters. No dot (-1) or a leading dot (0) gives null,
            // which throws below.
            var index = url.Host.IndexOf(".", StringComparison.CurrentCultureIgnoreCase);
            var subdomain = index > 0 ? url.Host.Substring(0, index) : null;
            if (String.IsNullOrEmpty(subdomain))
                throw new InvalidTenantException("Multi tenant mode enabled, you must provide subdomain.");
            // The subdomain is matched against tenant endpoints, and an unmatched one throws
            // instead of falling back to a default tenant.
            var tenantConfig = _mtfConfig.GetTenantConfigByEndpoint(subdomain);
            if (tenantConfig is null)
                throw new InvalidTenantException("Subdomain provided is not associated to a tenant.");
            return tenantConfig.Id;
        }
        private async Task<MainDatabaseContext> GetDb()
        {
            // The caller owns the returned context and must dispose it.
            return await _tenantDatabaseLocator.LocateDatabase(GetTenantId());
        }
        #endregion
        #region Notifications
        public async Task ProcessNotification(Guid tenantId, int partitionId, int customerId, AlarmEvent alarmEvent)
        {
            // The event's UTC time is passed as is and also converted with ToLocalTime, which uses
            // the server's time zone. StateVal is wrapped in a one-element array for the state
            // values.
            var notificationContext = new CreateNotificationContext(customerId, partitionId, alarmEvent.UTCTime, alarmEvent.UTCTime.ToLocalTime(), alarmEvent.StateId).WithStateVal(new object[] { alarmEvent.StateVal });
            // The panel relationship is always added, while the partition and zone relationships
            // are added only when the event carries their ids.
            notificationContext.Relationships.Add(typeof(AlarmPanel), alarmEvent.AlarmPanelId);
            if (alarmEvent.AlarmPartitionId.HasValue)
                notificationContext.Relationships.Add(typeof(AlarmPartition), alarmEvent.AlarmPartitionId.Value);
            if (alarmEvent.AlarmZoneId.HasValue)
                notificationContext.Relationships.Add(typeof(AlarmZone), alarmEvent.AlarmZoneId.Value);
            // The context is finalized before it goes to the notification processor for this
            // tenant.
            await _notificationProcessor.Process(tenantId, notificationContext.Finalize());
        }
        #endregion
    }
}
