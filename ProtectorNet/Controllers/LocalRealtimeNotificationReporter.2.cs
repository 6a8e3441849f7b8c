/*
 * Pushes realtime notifications to clients of a SignalR notification hub. Almost every method
 * builds group names from a tenant prefix of the form tenant::{tenantId}:: followed by a
 * partition, customer or direct administrator key, then sends one named client event with its
 * arguments to those groups. The session store is used only by the administrator overload of
 * AddOrUpdateNotificationStyle, which sends to one user's connection ids instead of to groups.
 * Lock and gateway status messages are built as expando objects, so optional fields are added only
 * when a value is present.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Db;
using ProtectorNet.RealTime;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.Controllers
{
    public class LocalRealtimeNotificationReporter : IRealtimeNotificationReporter
    {
        /// <summary>
        /// Hub context used to reach client groups and single connections from outside the hub.
        /// </summary>
        private readonly IHubContext<NotificationHub> _hubContext;
        /// <summary>
        /// Session store used to find an administrator's live connections by tenant and username.
        /// </summary>
        private readonly IRealtimeSessionStore _realtimeSessionStore;

        public LocalRealtimeNotificationReporter(IHubContext<NotificationHub> hubContext, IRealtimeSessionStore realtimeSessionStore)
        {
            _hubContext = hubContext;
            _realtimeSessionStore = realtimeSessionStore;
        }
        

        /// <summary>
        /// Reaches one administrator through a direct group; for administratorId 5 the group is
        /// tenant::{tenantId}::direct::administrator::5.
        /// </summary>
        public async Task NotifyAdministrator(Guid tenantId, int administratorId, string content)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){
                tenantPrefix + $"direct::administrator::{administratorId}", 
            }).SendAsync("notifyAdministrator", content);
        }

        /// <summary>
        /// Despite the name, this reaches every member of the customer group and of the partition
        /// group, not an administrator-specific group.
        /// </summary>
        public async Task NotifyAllAdministrators(Guid tenantId, int customerId, int partitionId, string content)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){
                tenantPrefix + $"customer::{customerId}", 
                tenantPrefix + $"partition::{partitionId}",
            }).SendAsync("notifyAdministrator", content);
        }

        /// <summary>
        /// No tenant id is taken here, so the customer group name is built with a fixed tenant part
        /// instead of a caller-supplied one.
        /// </summary>
        public async Task LDAPConflictMessage(int customerId, int conflictCount)
        {
            var tenantPrefix = $"tenant::{Guid.Empty}::";
            _hubContext.Clients.Groups(new List<string>(){
                tenantPrefix + $"customer::{customerId}", 
            }).SendAsync("ldapConflictMessage", conflictCount);
        }
        
        /// <summary>
        /// Sends the panel's firmware progress to the partition and customer groups; percent is
        /// passed through unchanged.
        /// </summary>
        public async Task FirmwareUpdate(Guid tenantId, int customerId, int partitionId, uint panelId, string status, double percent)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){
                tenantPrefix + $"partition::{partitionId}", 
                tenantPrefix + $"customer::{customerId}"
            }).SendAsync("firmwareUpdate", panelId, status, percent);

        }

        /// <summary>
        /// Only the customer group is told whether firmware is out of date; partition members are
        /// not included.
        /// </summary>
        public async Task FirmwareStatus(Guid tenantId, int customerId, bool outOfDate) 
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){
                tenantPrefix + $"customer::{customerId}", 
            }).SendAsync("firmwareStatus", outOfDate);
        }

        /// <summary>
        /// Tenant, partition, customer and MAC address all come from the panel session, so the
        /// session must have these values set.
        /// </summary>
        public async Task PanelConnected(IGen1PanelSession panelSession, bool requiresFirmwareUpdate) {
            var tenantPrefix = $"tenant::{panelSession.TenantId}::";

            _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{panelSession.PartitionId}", 
                tenantPrefix + $"customer::{panelSession.CustomerId}"
            }).SendAsync("connected", panelSession.MacAddress, requiresFirmwareUpdate);
        }
      
        /// <summary>
        /// Alarm panels use their own event name, so clients can tell them apart from the panel
        /// "connected" event.
        /// </summary>
        public async Task AlarmPanelConnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{partitionId}", 
                tenantPrefix + $"customer::{customerId}"
            }).SendAsync("alarm-connected", intregationId, id);
        }

        /// <summary>
        /// Sends the same "connected" event as PanelConnected, so clients handle gateways and
        /// panels with one handler.
        /// </summary>
        public async Task EngageGatewayConnected (Guid TenantId, int PartitionId, string MacAddress, int CustomerId , bool requiresFirmwareUpdate)
        {
            var tenantPrefix = $"tenant::{TenantId}::";

            await _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{PartitionId}", 
                tenantPrefix + $"customer::{CustomerId}"
            }).SendAsync("connected", MacAddress, requiresFirmwareUpdate);
        }

        /// <summary>
        /// Mirrors EngageGatewayDisonnected's connect counterpart; the "disconnected" event here
        /// also carries the firmware flag, which PanelDisconnected does not send.
        /// </summary>
        public async Task EngageGatewayDisonnected(Guid TenantId, int PartitionId, string MacAddress, int CustomerId , bool requiresFirmwareUpdate)
        {
            var tenantPrefix = $"tenant::{TenantId}::";

            await _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{PartitionId}", 
                tenantPrefix + $"customer::{CustomerId}"
            }).SendAsync("disconnected", MacAddress, requiresFirmwareUpdate);
        }

        /// <summary>
        /// Sends only the MAC address with "disconnected", so a client handler must accept the
        /// firmware flag as optional.
        /// </summary>
        public async Task PanelDisconnected(IGen1PanelSession panelSession) {
            var tenantPrefix = $"tenant::{panelSession.TenantId}::";
            _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{panelSession.PartitionId}", 
                tenantPrefix + $"customer::{panelSession.CustomerId}"
            }).SendAsync("disconnected", panelSession.MacAddress);
        }

        public async Task AlarmPanelDisconnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{partitionId}", 
                tenantPrefix + $"customer::{customerId}"
            }).SendAsync("alarm-disconnected", intregationId, id);
        }

        /// <summary>
        /// macAddress must not be null because it is upper-cased, which gives clients one casing to
        /// match; isError and isComplete default to false for progress messages.
        /// </summary>
        public async Task TableUpdateStatus (Guid tenantId, int customerId , int partitionId , string macAddress , string message , bool isError = false, bool isComplete = false)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{partitionId}", 
                tenantPrefix + $"customer::{customerId}"
            }).SendAsync("tableUpdateStatus",macAddress.ToUpper() , message , isError , isComplete);
        }

        /// <summary>
        /// Targets a single group; for a tenant the name is tenant::{tenantId}::All with no
        /// partition or customer part.
        /// </summary>
        public async Task UnknownPanelConnected(Guid tenantId, int unknownPanelCount) {
            var tenantPrefix = $"tenant::{tenantId}::All";
            _hubContext.Clients.Group(tenantPrefix).SendAsync("unknownPanel", unknownPanelCount);
        }

        /// <summary>
        /// Partition and customer members are told which panel connected without being installed.
        /// </summary>
        public async Task UninstalledPanelConnected(Guid tenantId, int customerId, int partitionId, int panelId) {
            var tenantPrefix = $"tenant::{tenantId}::";
            _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{partitionId}", 
                tenantPrefix + $"customer::{customerId}"
            }).SendAsync("uninstalledPanel", panelId);
        }

        /// <summary>
        /// Sends a style to one administrator's open connections rather than to groups; customerId
        /// is not used in the lookup.
        /// </summary>
        public async Task AddOrUpdateNotificationStyle(Guid tenantId, int customerId, NotificationStyle style, Administrator administrator)
        {
            IRealtimeSession session;
            // If the administrator has no realtime session in this tenant, nothing is sent.
            if (!_realtimeSessionStore.TryGetSession(tenantId, administrator.Credentials.Username, out session)) return;

            IRealtimeSession user;
            // Each connection of the session is collected by id so every open tab or device of
            // that user gets the style.
            if (_realtimeSessionStore.TryGetSession(tenantId, administrator.Credentials.Username, out user))
                _hubContext.Clients.Clients(user.Connections.Select(e => e.ConnectionId).ToList()).SendAsync("addOrUpdateStyle", style);
        }

        /// <summary>
        /// The partition group comes from the style's own PartitionId, so the style must carry the
        /// partition it belongs to.
        /// </summary>
        public async Task AddOrUpdateNotificationStyle(Guid tenantId, int customerId, NotificationStyle style)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            await _hubContext.Clients.Groups(new List<string>(){ 
                tenantPrefix + $"partition::{style.PartitionId}", 
                tenantPrefix + $"customer::{customerId}"
            }).SendAsync("addOrUpdateStyle", style);
        }

        /// <summary>
        /// Builds one "status" message for a lock and sends it to both the partition and customer
        /// groups.
        /// </summary>
        public async Task SchlageLockStatus(Guid tenantId, string statusId, int partitionId, int customerId, bool opener, bool strike, bool isOverride, string engageStatus,  DoorTimeZoneMode? timeZone, DoorStatus? doorStatus)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            string partitionSuffix = tenantPrefix + $"partition::{partitionId}";
            string customerSuffix = tenantPrefix + $"customer::{customerId}";

            // An expando object lets the optional fields below be left out of the message entirely
            // instead of being sent as null.
            dynamic statusInfo = new ExpandoObject();

            statusInfo.statusId = statusId;
            statusInfo.statusType = "SchlageLock";
            statusInfo.opener = opener;
            statusInfo.strike = strike;
            // The boolean override flag is mapped to OverrideType ON or OFF before sending.
            statusInfo.overridden = isOverride ? OverrideType.ON : OverrideType.OFF;
            
            // engageStatus is added only when given, so clients must treat it as possibly absent.
            if (engageStatus != null)
                statusInfo.engageStatus = engageStatus;

            // Enums are sent as their integer values; for example a time zone mode with underlying
            // value 2 is sent as 2.
            if (timeZone.HasValue)
                statusInfo.timeZone = (int) timeZone.Value;
            if (doorStatus.HasValue)
                statusInfo.status = (int)doorStatus.Value;

            // The cast to object is needed because SendAsync is an extension method and C# cannot
            // bind extension methods with a dynamic argument.
            await _hubContext.Clients.Groups(new List<string>(){ 
                partitionSuffix, 
                customerSuffix
            }).SendAsync("status", (object)statusInfo);
        }

        /// <summary>
        /// This overload reports a gateway as a "status" message with statusType SchlageGateway,
        /// keyed by its serial number, rather than as a "connected" event.
        /// </summary>
        public async Task EngageGatewayConnected(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, bool? LockConnected) 
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            string partitionSuffix = tenantPrefix + $"partition::{partitionId}";
            string customerSuffix = tenantPrefix + $"customer::{customerId}";

            dynamic statusInfo = new ExpandoObject();
            
            statusInfo.statusId= serialNumber;
            statusInfo.statusType= "SchlageGateway";
            statusInfo.connected= Connected;
            // lockConnected is added only when known, so an unknown lock state is omitted rather
            // than sent as false.
            if (LockConnected.HasValue)
                statusInfo.lockConnected= LockConnected;

            // Cast to object for the same binding reason as in SchlageLockStatus.
            await _hubContext.Clients.Groups(new List<string>(){ 
                partitionSuffix, 
                customerSuffix
            }).SendAsync("status", (object)statusInfo);
        }
    }
}
