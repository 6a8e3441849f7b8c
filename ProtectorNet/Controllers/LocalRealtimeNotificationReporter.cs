/*
 * Sends real-time events to web clients through a SignalR hub context, addressing them by group
 * names that start with a tenant prefix such as tenant::{id}:: followed by a scope:
 * partition::{n}, customer::{n}, direct::administrator::{n}, status::User::{n} or All. Most
 * methods target the partition and customer groups together, some target the tenant-wide All
 * group, and a few address connection ids taken from the session store or passed in directly. The
 * session store is the only other state; it is read to find an administrator's connections and to
 * tell whether a tenant has any live connection. Many sends discard their task, so callers
 * awaiting those methods do not wait for delivery.
 */
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.Controllers
{
    public class LocalRealtimeNotificationReporter : IRealtimeNotificationReporter
    {
        private readonly IHubContext<NotificationHub> _hubContext;
        /// <summary>
        /// Only read in this class: looked up by tenant alone or by tenant and username, and yields
        /// sessions that hold connection ids.
        /// </summary>
        private readonly IRealtimeSessionStore _realtimeSessionStore;

        public LocalRealtimeNotificationReporter(IHubContext<NotificationHub> hubContext, IRealtimeSessionStore realtimeSessionStore)
        {
            _hubContext = hubContext;
            _realtimeSessionStore = realtimeSessionStore;
        }

        #region Client Notification API

        /// <summary>
        /// Reaches only the administrator's direct group, for example
        /// tenant::{id}::direct::administrator::12 for id 12, but uses the same notifyAdministrator
        /// event as the broadcast below.
        /// </summary>
        public async Task NotifyAdministrator(Guid tenantId, int administratorId, string content)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            // The send task is discarded, so the returned task completes without waiting and send
            // exceptions never reach the caller.
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}direct::administrator::{administratorId}"
                })
                .SendAsync("notifyAdministrator", content);
        }

        /// <summary>
        /// Customer 7 and partition 2 give the groups tenant::{id}::customer::7 and
        /// tenant::{id}::partition::2, and members of either group receive the content.
        /// </summary>
        public async Task NotifyAllAdministrators(Guid tenantId, int customerId, int partitionId, string content)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}customer::{customerId}",
                    $"{tenantPrefix}partition::{partitionId}"
                })
                .SendAsync("notifyAdministrator", content);
        }

        /// <summary>
        /// Has no tenant parameter, so its prefix is built from Guid.Empty and only the customer
        /// group under that prefix is reached.
        /// </summary>
        public async Task LDAPConflictMessage(int customerId, int conflictCount)
        {
            var tenantPrefix = $"tenant::{Guid.Empty}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("ldapConflictMessage", conflictCount);
        }

        /// <summary>
        /// Panel id, status text and percent are forwarded unchanged, with no range check on
        /// percent.
        /// </summary>
        public async Task FirmwareUpdate(Guid tenantId, int customerId, int partitionId, uint panelId, string status, double percent)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{partitionId}",
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("firmwareUpdate", panelId, status, percent);
        }

        /// <summary>
        /// Only the customer group gets this flag, not the partition groups.
        /// </summary>
        public async Task FirmwareStatus(Guid tenantId, int customerId, bool outOfDate)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("firmwareStatus", outOfDate);
        }

        /// <summary>
        /// Shares the connected event name with EngageGatewayConnected, so clients receive panel
        /// and gateway connects as a MAC address plus a firmware flag in both cases.
        /// </summary>
        public async Task PanelConnected(IGen1PanelSession panelSession, bool requiresFirmwareUpdate)
        {
            var tenantPrefix = $"tenant::{panelSession.TenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{panelSession.PartitionId}",
                    $"{tenantPrefix}customer::{panelSession.CustomerId}"
                })
                .SendAsync("connected", panelSession.MacAddress, requiresFirmwareUpdate);
        }

        /// <summary>
        /// Takes partitionId before customerId, unlike FirmwareUpdate, and sends the integration id
        /// and numeric id under its own alarm-connected event.
        /// </summary>
        public async Task AlarmPanelConnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{partitionId}",
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("alarm-connected", intregationId, id);
        }

        public async Task EngageGatewayConnected(Guid TenantId, int PartitionId, string MacAddress, int CustomerId, bool requiresFirmwareUpdate)
        {
            var tenantPrefix = $"tenant::{TenantId}::";
            // Here the send is awaited, so the caller waits for it and its exceptions propagate.
            await _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{PartitionId}",
                    $"{tenantPrefix}customer::{CustomerId}"
                })
                .SendAsync("connected", MacAddress, requiresFirmwareUpdate);
        }

        /// <summary>
        /// Uses the same disconnected event as PanelDisconnected but adds the firmware flag as a
        /// second argument.
        /// </summary>
        public async Task EngageGatewayDisonnected(Guid TenantId, int PartitionId, string MacAddress, int CustomerId, bool requiresFirmwareUpdate)
        {
            var tenantPrefix = $"tenant::{TenantId}::";
            await _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{PartitionId}",
                    $"{tenantPrefix}customer::{CustomerId}"
                })
                .SendAsync("disconnected", MacAddress, requiresFirmwareUpdate);
        }

        public async Task PanelDisconnected(IGen1PanelSession panelSession)
        {
            var tenantPrefix = $"tenant::{panelSession.TenantId}::";

            // Sends only the MAC address under disconnected, one argument fewer than the gateway
            // variant.
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{panelSession.PartitionId}",
                    $"{tenantPrefix}customer::{panelSession.CustomerId}"
                })
                .SendAsync("disconnected", panelSession.MacAddress);
        }

        public async Task AlarmPanelDisconnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id)
        {
            var tenantPrefix = $"tenant::{tenantId}::";

            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{partitionId}",
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("alarm-disconnected", intregationId, id);
        }


        /// <summary>
        /// MAC addresses are upper-cased before sending, so ab:cd becomes AB:CD; a null macAddress
        /// throws before anything is sent.
        /// </summary>
        public async Task TableUpdateStatus(Guid tenantId, int customerId, int partitionId, string macAddress, string message, bool isError = false, bool isComplete = false)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{partitionId}",
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("tableUpdateStatus", macAddress.ToUpper(), message, isError, isComplete);
        }

        public async Task TableUpdateStatusAll(Guid tenantId, string macAddress, string message, bool isError = false, bool isComplete = false)
        {
            // The prefix already ends in ::, so appending All yields the tenant-wide group
            // tenant::{id}::All.
            var tenantPrefix = $"tenant::{tenantId}::All";
            await _hubContext.Clients
                .Group(tenantPrefix)
                .SendAsync("tableUpdateStatus", macAddress.ToUpper(), message, isError, isComplete);
        }

        /// <summary>
        /// Counts go out as given: nothing enforces completed not exceeding total or total above
        /// zero, and isComplete and cancelled are independent flags.
        /// </summary>
        public async Task EvoStatusRefreshProgress(Guid tenantId, int completed, int total, string currentName, bool isComplete, bool cancelled)
        {
            var tenantPrefix = $"tenant::{tenantId}::All";
            await _hubContext.Clients
                .Group(tenantPrefix)
                .SendAsync("evoStatusRefreshProgress", completed, total, currentName, isComplete, cancelled);
        }

        /// <summary>
        /// Status groups use their own status:: segment, separate from the partition and customer
        /// groups.
        /// </summary>
        public async Task EvoCredentialStatus(Guid tenantId, IReadOnlyList<EvoSaffireCredentialStatus> statuses)
        {
            var statusPrefix = $"tenant::{tenantId}::status::";

            // The full list goes first to the User::All group, even when it is empty.
            await _hubContext.Clients
                .Group($"{statusPrefix}User::All")
                .SendAsync("evoCredentialStatus", statuses);

            // Then each user's group gets only its own entries, so statuses for users 3, 3 and 5
            // send two items to User::3 and one to User::5; an empty list sends nothing here.
            foreach (var user in statuses.GroupBy(s => s.UserId))
            {
                await _hubContext.Clients
                    .Group($"{statusPrefix}User::{user.Key}")
                    .SendAsync("evoCredentialStatus", user.ToList());
            }
        }

        /// <summary>
        /// True when at least one of the tenant's sessions has at least one connection; a tenant
        /// with no sessions gives false.
        /// </summary>
        public bool HasConnections(Guid tenantId)
        {
            var sessions = _realtimeSessionStore.GetSessionsByTenant(tenantId);
            return sessions.Any(s => s.Connections.Any());
        }


        /// <summary>
        /// Sends the current unknown-panel count tenant-wide rather than per partition or customer.
        /// </summary>
        public async Task UnknownPanelConnected(Guid tenantId, int unknownPanelCount)
        {
            var tenantPrefix = $"tenant::{tenantId}::All";

            _ = _hubContext.Clients
                .Group(tenantPrefix)
                .SendAsync("unknownPanel", unknownPanelCount);
        }

        /// <summary>
        /// The panel id goes to the partition and customer groups under the uninstalledPanel event.
        /// </summary>
        public async Task UninstalledPanelConnected(Guid tenantId, int customerId, int partitionId, int panelId)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{partitionId}",
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("uninstalledPanel", panelId);
        }

        /// <summary>
        /// Looks the administrator's session up by tenant and login username and returns quietly
        /// when none exists.
        /// </summary>
        public async Task AddOrUpdateNotificationStyle(Guid tenantId, int customerId, NotificationStyle style, Administrator administrator)
        {
            if (!_realtimeSessionStore.TryGetSession(tenantId, administrator.Credentials.Username, out var adminSession))
                return;

            // Sends to every connection id of that one session, so all of the administrator's open
            // connections get the style.
            if (_realtimeSessionStore.TryGetSession(tenantId, administrator.Credentials.Username, out var user))
                _ = _hubContext.Clients
                    .Clients(user.Connections.Select(e => e.ConnectionId).ToList())
                    .SendAsync("addOrUpdateStyle", style);
        }

        /// <summary>
        /// The partition group comes from style.PartitionId, not from a parameter, while the
        /// customer group comes from customerId.
        /// </summary>
        public async Task AddOrUpdateNotificationStyle(Guid tenantId, int customerId, NotificationStyle style)
        {
            var tenantPrefix = $"tenant::{tenantId}::";

            await _hubContext.Clients
                .Groups(new List<string>()
                {
                    $"{tenantPrefix}partition::{style.PartitionId}",
                    $"{tenantPrefix}customer::{customerId}"
                })
                .SendAsync("addOrUpdateStyle", style);
        }

        public async Task SchlageLockStatus(Guid tenantId, string statusId, int partitionId, int customerId, bool opener, bool strike, bool isOverride, string? engageStatus, DoorTimeZoneMode? timeZone, DoorStatus? doorStatus)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            var partitionSuffix = $"{tenantPrefix}partition::{partitionId}";
            var customerSuffix = $"{tenantPrefix}customer::{customerId}";
            // Builds an expando so that optional members can be left out entirely instead of being
            // set to null.
            dynamic statusInfo = new System.Dynamic.ExpandoObject();
            statusInfo.statusId = statusId;
            statusInfo.statusType = "SchlageLock";
            statusInfo.opener = opener;
            statusInfo.strike = strike;
            // The boolean is mapped to OverrideType.OverriddenUntilResume or OverrideType.NoOverride, as the Schlage gateway session maps it.
            statusInfo.overridden = isOverride ? OverrideType.OverriddenUntilResume : OverrideType.NoOverride;
            // Each optional member is added only when its value is present; the enum values are
            // stored as ints.
            if (engageStatus != null)
                statusInfo.engageStatus = engageStatus;
            if (timeZone != null)
                statusInfo.timeZone = (int)timeZone;
            if (doorStatus != null)
                statusInfo.status = (int)doorStatus;
            await _hubContext.Clients
                .Groups(new List<string>()
                {
                    partitionSuffix,
                    customerSuffix
                })
                .SendAsync("status", (object)statusInfo);
        }

        public async Task EngageGatewayConnected(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, bool? LockConnected)
        {
            var tenantPrefix = $"tenant::{tenantId}::";
            var partitionSuffix = $"{tenantPrefix}partition::{partitionId}";
            var customerSuffix = $"{tenantPrefix}customer::{customerId}";
            // The gateway's serial number serves as its status id, with status type
            // SchlageGateway.
            dynamic statusInfo = new System.Dynamic.ExpandoObject();
            statusInfo.statusId = serialNumber;
            statusInfo.statusType = "SchlageGateway";
            statusInfo.connected = Connected;
            // lockConnected is added only when the nullable flag has a value.
            if (LockConnected != null)
                statusInfo.lockConnected = LockConnected;
            await _hubContext.Clients
                .Groups(new List<string>()
                {
                    partitionSuffix,
                    customerSuffix
                })
                .SendAsync("status", (object)statusInfo);
        }

        public async Task SendRawCardRead(string connectionId, int panelId, int readerId, ushort? siteCode, uint? cardNumber, string data, int numOfBits)
        {
            // Goes to a single connection id, not a group; null site code or card number become
            // null members of the anonymous payload.
            await _hubContext.Clients
                .Client(connectionId)
                .SendAsync("rawCardRead", new
                {
                    PanelId = panelId,
                    ReaderId = readerId,
                    SiteCode = siteCode,
                    CardNumber = cardNumber,
                    Data = data,
                    NumOfBits = numOfBits,
                });
        }

        public async Task ObsidianConnected(Guid tenantId, bool connected)
        {
            var tenantPrefix = $"tenant::{tenantId}::All";
            // A one-element group list, so it reaches the same tenant-wide All group that other
            // methods address with Group; the task is discarded.
            _ = _hubContext.Clients
                .Groups(new List<string>()
                {
                    tenantPrefix
                })
                .SendAsync("obsidianConnected", connected);
        }

        #endregion
    }
}
