/*
 * Exposes the SignalR methods that clients call to receive tenant notifications and status
 * updates. Connecting puts an authenticated caller into tenant-wide and per-administrator groups
 * and records the connection in the session store, and disconnecting removes it again. Clients
 * then call Init to join partition or customer groups, and use the subscribe methods, which hand
 * the stored connection to the status subscriber and return a subscription id. The virtual keypad
 * methods check sysadmin rights and panel access against the tenant database before joining or
 * leaving a per-panel group.
 */
using Microsoft.AspNetCore.Http;
using ProtectorNet.RealTime.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.RealTime
{
    public class NotificationHub : HCHubBase
    {
        private readonly IRealtimeStatusSubscriber _realtimeStatusSubscriber;
        private readonly IAlarmFactory _alarmFactory;
        private readonly ITenantDatabaseLocator _dbLocator;

        public NotificationHub(IRealtimeSessionStore sessionStore,
                               IHttpContextAccessor httpContextAccessor,
                               IRealtimeStatusSubscriber realtimeStatusSubscriber,
                               IPrivilegeCache privilegeCache,
                               IAlarmFactory alarmFactory,
                               ITenantDatabaseLocator dbLocator) : base(sessionStore, httpContextAccessor, privilegeCache)
        {
            _realtimeStatusSubscriber = realtimeStatusSubscriber;
            _alarmFactory = alarmFactory;
            _dbLocator = dbLocator;
        }

        public override async Task OnConnectedAsync()
        {
            // The base call runs first; an unauthenticated caller still connects but joins no
            // groups and is not stored, so later hub calls find no connection and return early.
            await base.OnConnectedAsync();

            var session = GetSession();
            if (session == null)
                return;

            // Every group name carries this prefix; for tenant T the broadcast group is
            // tenant::T::All, which is what RealtimeCommunicator builds from tenant T and group id
            // All.
            string tenantPrefix = "tenant::" + session.TenantId + "::";
            await Groups.AddToGroupAsync(Context.ConnectionId, tenantPrefix + "All");
            await Groups.AddToGroupAsync(Context.ConnectionId, tenantPrefix + "direct::administrator::" + session.AdministratorId);
            // The result is not checked; if adding fails, GetConnection later returns null and the
            // other hub methods do nothing for this connection.
            _sessionStore.TryAddConnection(session, Context.ConnectionId);
        }

        public override async Task OnDisconnectedAsync(Exception ex)
        {
            await base.OnDisconnectedAsync(ex);

            var session = GetSession();
            if (session == null)
                return;

            // When this was the user's last connection, the store also drops the session.
            _sessionStore.TryRemoveConnection(session, Context.ConnectionId);
        }



        public async Task Init(string context, int? partitionId)
        {
            var session = GetSession();
            if (session == null)
                return;

            // Requires the connection stored by OnConnectedAsync; without it Init neither joins
            // groups nor initialises the connection.
            var connection = GetConnection();
            if (connection == null)
                return;


            string tenantPrefix = "tenant::" + session.TenantId + "::";

            // Sysadmins join one group: the requested partition, or their whole customer when none
            // is given.
            if (session.IsSysAdmin)
            {
                if (partitionId.HasValue)
                    await Groups.AddToGroupAsync(Context.ConnectionId, tenantPrefix + "partition::" + partitionId.Value);
                else
                    await Groups.AddToGroupAsync(Context.ConnectionId, tenantPrefix + "customer::" + session.CustomerId);
            }
            else
            {
                // Other users join only the partitions they hold; with partitions 1 and 2 and a
                // request for 3, no group is joined.
                var partitions = await session.GetPartitions();
                foreach (var part in partitions)
                {
                    if (!partitionId.HasValue || partitionId.Value == part)
                        await Groups.AddToGroupAsync(Context.ConnectionId, tenantPrefix + "partition::" + part);
                }
            }

            // The context and partition are stored on the connection even when no group was
            // joined.
            connection.Init(context, partitionId);
        }

        public async Task<Guid> SubscribeToStatus(List<string> macAddresses)
        {
            var connection = GetConnection();
            // Guid.Empty tells the client there is no stored connection; the other subscription
            // methods below follow the same convention.
            if (connection == null)
                return Guid.Empty;

            return await _realtimeStatusSubscriber.SubscribeToPanelsAsync(connection, macAddresses, true);
        }

        public async Task<Guid> SubscribeToStatusIds(List<string> statusIds)
        {
            var connection = GetConnection();
            if (connection == null)
                return Guid.Empty;

            return await _realtimeStatusSubscriber.SubscribeToStatusIdsAsync(connection, statusIds);
        }

        public async Task<Guid> SubscribeToDevices(StatusEntityCategory category, List<int> ids)
        {
            var connection = GetConnection();
            if (connection == null)
                return Guid.Empty;

            return await _realtimeStatusSubscriber.SubscribeToDevicesAsync(connection, category, ids);
        }

        public async Task<Guid> SubscribeToPartitions(StatusEntityCategory category, List<int> partitionIds)
        {
            var connection = GetConnection();
            if (connection == null)
                return Guid.Empty;

            return await _realtimeStatusSubscriber.SubscribeToPartitionsAsync(connection, category, partitionIds);
        }

        public async Task<Guid> RenewStatus(Guid id)
        {
            var connection = GetConnection();
            if (connection == null)
                return Guid.Empty;

            // Renew is called synchronously, and the id is echoed back so the client can match the
            // reply.
            _realtimeStatusSubscriber.Renew(connection, id);
            return await Task.FromResult(id);
        }

        public async Task<Guid> UnsubscribeStatus(Guid id)
        {
            var connection = GetConnection();
            if (connection == null)
                return Guid.Empty;

            await _realtimeStatusSubscriber.UnsubscribeAsync(connection, id);
            return id;
        }

        public async Task<string> SubscribeToVirtualKeypad(int alarmPanelId)
        {
            var connection = GetConnection();
            // Each failed check returns the Error name as a string instead of throwing, so the
            // client always receives a single result value.
            if (connection == null)
                return VirtualKeypadStatus.Error.ToString();

            var session = GetSession();
            if (session == null || !session.IsSysAdmin)
                return VirtualKeypadStatus.Error.ToString();

            if (!session.HasPermission(Permissions.UsePanelPinPadNoLimitToCustomer))
                return VirtualKeypadStatus.Error.ToString();

            var db = await _dbLocator.LocateDatabase(session.TenantId);

            // The panel query goes through the soft-delete and permission filters before matching
            // the id, so a panel excluded by them returns Error just like an unknown id.
            var panel = await ServiceExtensionHelpers.FilterSoftDeleted(db.AlarmPanels).FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.UsePanelPinPadNoLimitToCustomer).Where(e => e.Id == alarmPanelId).FirstOrDefaultAsync();
            if (panel == null)
                return VirtualKeypadStatus.Error.ToString();

            // The command object is chosen by the panel's type and decides whether the keypad can
            // be taken.
            var command = _alarmFactory.GetIxroViamand(panel.Type);

            // When the keypad cannot be used, AlreadyUsed is returned and the connection joins no
            // group.
            if (!await command.CanUseKeypad(panel))
                return VirtualKeypadStatus.AlreadyUsed.ToString();

            // The tenant comes from the stored connection's session, which was found under the
            // same tenant key as session.
            string tenantPrefix = "tenant::" + connection.Session.TenantId + "::";
            await Groups.AddToGroupAsync(Context.ConnectionId, tenantPrefix + "virtualKeypad::" + alarmPanelId);
            return VirtualKeypadStatus.Subscribed.ToString();
        }

        /// <summary>
        /// Goes through the same permission and panel checks as subscribing before leaving the
        /// group; a keypad in use does not keep the connection in it.
        /// </summary>
        public async Task<string> UnsubscribeVirtualKeypad(int alarmPanelId)
        {
            var connection = GetConnection();
            if (connection == null)
                return VirtualKeypadStatus.Error.ToString();

            var session = GetSession();
            if (session == null || !session.IsSysAdmin)
                return VirtualKeypadStatus.Error.ToString();

            if (!session.HasPermission(Permissions.UsePanelPinPadNoLimitToCustomer))
                return VirtualKeypadStatus.Error.ToString();

            var db = await _dbLocator.LocateDatabase(session.TenantId);

            var panel = await ServiceExtensionHelpers.FilterSoftDeleted(db.AlarmPanels).FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.UsePanelPinPadNoLimitToCustomer).Where(e => e.Id == alarmPanelId).FirstOrDefaultAsync();
            // If the filters now exclude the panel, Error is returned and the connection stays in
            // the group.
            if (panel == null)
                return VirtualKeypadStatus.Error.ToString();

            string tenantPrefix = "tenant::" + connection.Session.TenantId + "::";
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, tenantPrefix + "virtualKeypad::" + alarmPanelId);
            return VirtualKeypadStatus.Unsubscribed.ToString();
        }
    }
}
