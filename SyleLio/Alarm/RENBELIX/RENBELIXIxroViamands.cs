/*
 * Turns each operator command on an alarm panel into a call on the live remote session of the
 * server that owns the panel. Every method takes the same path: it casts the panel to
 * RENBELIXAlarmPanel and takes its AlarmServer as RENBELIXAlarmServer. It then looks up the session by that
 * server's public key in the shared store and awaits the matching call on session.Connection. The
 * connection receives panels, partitions, zones and access codes as IntegrationId and SystemIndex
 * values, not as the objects. When no session is registered for the key, the command is dropped
 * and the task completes without error.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.Alarm.RENBELIX.SignalR;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Alarm;

namespace ProtectorNet.Alarm.RENBELIX
{
    public class RENBELIXIxroViamands : IIxroViamandService
    {
        private readonly IHubContext<RENBELIXSignalRHub> hubContext;
        /// <summary>
        /// The store is registered as a singleton, so every transient instance of this class sees
        /// the same sessions, and a session added or removed elsewhere affects the next lookup
        /// here.
        /// </summary>
        private readonly IDSCSessionStore _store;

        public RENBELIXIxroViamands(IHubContext<RENBELIXSignalRHub> _hubContext, IDSCSessionStore store)
        {
            hubContext = _hubContext;
            _store = store;

        }

        /// <summary>
        /// The panel must be a RENBELIXAlarmPanel whose AlarmServer is a RENBELIXAlarmServer; otherwise the
        /// as casts yield null and the next member access throws NullReferenceException before any
        /// session lookup.
        /// </summary>
        public async Task UpdateMasterCode(IAlarmPanel panel, string newCode)
        {
            var renbelixServer = (panel as RENBELIXAlarmPanel).AlarmServer as RENBELIXAlarmServer;
            // A missing session ends the method silently: if the server's key has no entry,
            // newCode is never sent and the caller's await still completes normally, so the caller
            // cannot tell a dropped command from a delivered one.
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.UpdateMasterCode(panel.IntegrationId, newCode);
        }
        public async Task DisconnectPanel(IAlarmPanel panel)
        {
            // The console line is written before the lookup, so it appears even when no session
            // exists and nothing is sent.
            Console.WriteLine("Disconnect Panel");
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.DisconnectPanel(renbelixPanel.IntegrationId);
        }

        public async Task WritePartitionLabel(IAlarmPanel panel, IAlarmPartition partition, string newLabel)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // The partition reaches the connection only as its SystemIndex paired with the panel's
            // IntegrationId, and the label text is forwarded unchanged with no length or character
            // checks here.
            await session.Connection.WritePartitionLabel(panel.IntegrationId, partition.SystemIndex, newLabel);
        }

        public async Task WriteZoneLabel(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, string newLabel)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // Zone commands address a zone by both the partition's and the zone's SystemIndex, so
            // both objects must belong to this panel; nothing here checks that they do.
            await session.Connection.WriteZoneLabel(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, newLabel);
        }
        public async Task ArmPartitionAsync(IAlarmPanel panel, IAlarmPartition partition, AlarmArmState state)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // The requested AlarmArmState is forwarded unchanged, with no check of the partition's
            // current state here.
            await session.Connection.ArmPartitionAsync(panel.IntegrationId, partition.SystemIndex, state);
        }

        public async Task DisarmPartitionAsync(IAlarmPanel panel, IAlarmPartition partition)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.DisarmPartitionAsync(panel.IntegrationId, partition.SystemIndex);
        }

        public async Task ActivateAlarmAsync(IAlarmPanel panel, IAlarmPartition partition, ActivateAlarmType type)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // As with the other partition commands, the ActivateAlarmType value reaches the
            // connection unchanged, together with the panel's IntegrationId and the partition's
            // SystemIndex.
            await session.Connection.ActivateAlarmAsync(panel.IntegrationId, partition.SystemIndex, type);
        }

        public async Task SilenceAlarmAsync(IAlarmPanel panel, IAlarmPartition partition)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.SilenceAlarmAsync(panel.IntegrationId, partition.SystemIndex);
        }

        public async Task ActivateCommandOutputAsync(IAlarmPanel panel, IAlarmPartition partition, int outputIndex, ToggleState state)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // outputIndex is a raw int with no range check here, so any value, including zero or a
            // negative number, reaches the connection as given.
            await session.Connection.ActivateCommandOutputAsync(panel.IntegrationId, partition.SystemIndex, outputIndex, state);
        }

        public async Task SetDoorChimeStateAsync(IAlarmPanel panel, IAlarmPartition partition, ToggleState state)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.SetDoorChimeStateAsync(panel.IntegrationId, partition.SystemIndex, state);
        }

        /// <summary>
        /// Unlike the other commands, this one returns a value. It gives false when no session
        /// exists for the server's key and otherwise whatever the connection reports for this
        /// panel, so a missing session and a refused keypad look the same to the caller.
        /// </summary>
        public async Task<bool> CanUseKeypad(IAlarmPanel panel)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return false;

            return await session.Connection.CanUseKeypad(panel.IntegrationId);
        }

        public async Task KeyPressed(IAlarmPanel panel, IAlarmPartition partition, AlarmKeypad key)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // Each call carries a single AlarmKeypad key, so entering a multi-key sequence takes
            // one awaited call per key, in order.
            await session.Connection.KeyPressed(panel.IntegrationId, partition.SystemIndex, key);
        }

        public async Task ResetDuress(IAlarmPanel panel, IAlarmPartition partition)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.ResetDuress(panel.IntegrationId, partition.SystemIndex);
        }

        public async Task RefreshAlarmPartition(IAlarmPanel panel, IAlarmPartition partition)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // The method returns a plain Task, so no refreshed partition state comes back through
            // this call.
            await session.Connection.RefreshAlarmPartition(panel.IntegrationId, partition.SystemIndex);
        }


        public async Task BypassZoneAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, bool state)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // state is forwarded as a plain bool; SetZoneBypassEnableAsync below takes the same
            // arguments but invokes a different connection method, so the two are not
            // interchangeable.
            await session.Connection.BypassZoneAsync(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, state);
        }
        public async Task SetZoneBypassEnableAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, bool state)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.SetZoneBypassEnableAsync(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, state);
        }

        public async Task SetZoneChimeFunctionEnableAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, bool state)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.SetZoneChimeFunctionEnableAsync(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, state);
        }

        public async Task RefreshAlarmZone(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.RefreshAlarmZone(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex);
        }


        public async Task AddAccessCodeAsync(IAlarmPanel panel, string name, string value)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // A new code is sent with only its name and value and no SystemIndex, so the panel's
            // IntegrationId is the only identifier passed.
            await session.Connection.AddAccessCodeAsync(panel.IntegrationId, name, value);
        }

        public async Task AssignAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, int[] partitionIndice)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // partitionIndice is passed on as the same array reference with no validation here; an
            // empty array sends an empty set of partitions.
            await session.Connection.AssignAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex, partitionIndice);
        }
        public async Task UnassignAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, int[] partitionIndice)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.UnassignAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex, partitionIndice);
        }

        public async Task RemoveAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // An existing code is addressed only by accessCode.SystemIndex, so the object must
            // describe a code on this panel.
            await session.Connection.RemoveAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex);
        }

        public async Task UpdateAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, string label, string value)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // label and value go out together in one call, and neither is checked here for null or
            // empty.
            await session.Connection.UpdateAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex, label, value);
        }

        public async Task SetAccessCodeAttributesAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, AccessCodeAttributes permission)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            await session.Connection.SetAccessCodeAttributesAsync(panel.IntegrationId, accessCode.SystemIndex, permission);
        }




        public async Task SetMessageACK(IAlarmPanel panel, Guid messageId)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // The panel only selects the session; the acknowledgement itself carries just
            // messageId and no IntegrationId, so it is not tied to a particular panel on that
            // server.
            await session.Connection.SetMessageACK(messageId);
        }

        public async Task SendMessage(IAlarmPanel panel, string message)
        {
            var renbelixPanel = panel as RENBELIXAlarmPanel;
            var renbelixServer = renbelixPanel.AlarmServer as RENBELIXAlarmServer;
            if (!_store.TryGetSessionByPublicKey(renbelixServer.PublicKey, out var session)) return;

            // As with SetMessageACK, the message goes to the session's connection without a panel
            // identifier, so the panel argument serves only to find the server's session.
            await session.Connection.SendMessage(message);
        }
    }
}
