/*
 * Forwards alarm-panel commands from the service interface to a link object that the server
 * process hands out on demand. Each method asks the server process for the link at call time, then
 * relays the call with plain identifiers: the panel's IntegrationId and the SystemIndex of any
 * partition, zone or access code. When no link is available, the methods return without sending
 * anything and without raising an error. The only exception is CanUseKeypad, which reports false
 * instead. No state is kept beyond the server reference, so calls may come in any order.
 */
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Alarm.Abstract;

namespace ProtectorNet.Alarm.RENBELIX
{
    /// <summary>
    /// The server process comes in through the primary constructor and is the only dependency; the
    /// link itself is never cached here.
    /// </summary>
    public class RENBELIXIxroViamands(RENBELIXServerProcess renbelixServer) : IIxroViamandService
    {
        /// <summary>
        /// Because the link is fetched through this field on every call, a link that comes up or
        /// drops after construction is noticed by the next call without any reset.
        /// </summary>
        private readonly RENBELIXServerProcess _renbelixServer = renbelixServer;

        public async Task UpdateMasterCode(IAlarmPanel panel, string newCode)
        {
            // When TryGetRPC fails, the task completes normally and the code is silently not sent,
            // so callers cannot tell a skipped update from a successful one.
            if(_renbelixServer.TryGetRPC(out IWebToAlarmLink rpc))
            {
                // Exceptions raised by the link surface to the caller through this await; nothing
                // here catches them.
                await rpc.UpdateMasterCode(panel.IntegrationId, newCode);
            }
        }

        public async Task DisconnectPanel(IAlarmPanel panel)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink rpc))
            {
                // The panel is addressed only by IntegrationId; no other panel property reaches
                // the link.
                await rpc.DisconnectPanel(panel.IntegrationId); return;
            }
        }

        public async Task WritePartitionLabel(IAlarmPanel panel, IAlarmPartition partition, string newLabel)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink rpc))
            {
                // Partitions are addressed by SystemIndex rather than by any object reference. The
                // label text is passed through unchanged, with no length or content check here.
                await rpc.WritePartitionLabel(panel.IntegrationId, partition.SystemIndex, newLabel);
            }
        }

        public async Task WriteZoneLabel(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, string newLabel)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink rpc))
            {
                // The zone's SystemIndex travels together with its partition's SystemIndex. For
                // example, zone index 3 under partition index 1 arrives at the link as the pair
                // (1, 3).
                await rpc.WriteZoneLabel(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, newLabel);
            }
        }

        public async Task ArmPartitionAsync(IAlarmPanel panel, IAlarmPartition partition, AlarmArmState state)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // The requested arm state is forwarded as given; choosing or validating the mode
                // is left to the link.
                await alarmControllerRPC.ArmPartitionAsync(panel.IntegrationId, partition.SystemIndex, state);
            }
        }

        public async Task DisarmPartitionAsync(IAlarmPanel panel, IAlarmPartition partition)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.DisarmPartitionAsync(panel.IntegrationId, partition.SystemIndex);
            }
        }

        public async Task ActivateAlarmAsync(IAlarmPanel panel, IAlarmPartition partition, ActivateAlarmType type)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // The alarm type value is passed through unchanged, so any value of the enum
                // reaches the link.
                await alarmControllerRPC.ActivateAlarmAsync(panel.IntegrationId, partition.SystemIndex, type);
            }
        }

        public async Task SilenceAlarmAsync(IAlarmPanel panel, IAlarmPartition partition)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.SilenceAlarmAsync(panel.IntegrationId, partition.SystemIndex);
            }
        }

        public async Task ActivateCommandOutputAsync(IAlarmPanel panel, IAlarmPartition partition, Int32 outputIndex, ToggleState state)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // outputIndex is a raw integer that is forwarded without a range check. A negative
                // or out-of-range number goes to the link as is.
                await alarmControllerRPC.ActivateCommandOutputAsync(panel.IntegrationId, partition.SystemIndex, outputIndex, state);
            }
        }

        public async Task SetDoorChimeStateAsync(IAlarmPanel panel, IAlarmPartition partition, ToggleState state)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.SetDoorChimeStateAsync(panel.IntegrationId, partition.SystemIndex, state);
            }
        }

        public async Task<bool> CanUseKeypad(IAlarmPanel panel)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // Only this method produces a result, and it is taken directly from the link.
                return await alarmControllerRPC.CanUseKeypad(panel.IntegrationId);
            }
            // A missing link is reported the same way as a panel whose keypad cannot be used, so
            // false does not distinguish the two cases.
            return false;
        }

        public async Task KeyPressed(IAlarmPanel panel, IAlarmPartition partition, AlarmKeypad key)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // Each key press is sent as its own call; no buffering or ordering across calls
                // happens here.
                await alarmControllerRPC.KeyPressed(panel.IntegrationId, partition.SystemIndex, key);
            }
        }

        public async Task BypassZoneAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, Boolean state)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.BypassZoneAsync(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, state);
            }
        }

        public async Task SetZoneBypassEnableAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, Boolean state)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // This method shares its argument shape with BypassZoneAsync but calls a separate
                // link method, so the two must not be swapped.
                await alarmControllerRPC.SetZoneBypassEnableAsync(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, state);
            }
        }

        public async Task SetZoneChimeFunctionEnableAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, Boolean state)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.SetZoneChimeFunctionEnableAsync(panel.IntegrationId, partition.SystemIndex, zone.SystemIndex, state);
            }
        }

        public async Task AddAccessCodeAsync(IAlarmPanel panel, string name, string value)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // A new code is sent with only its name and value, because no SystemIndex exists
                // for it yet. Any later assign, update or remove call needs the index reported
                // back for that code.
                await alarmControllerRPC.AddAccessCodeAsync(panel.IntegrationId, name, value);
            }
        }

        public async Task AssignAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, Int32[] partitionIndice)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // The partition index array is handed over as is, with no copy, de-duplication or
                // empty check.
                await alarmControllerRPC.AssignAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex, partitionIndice);
            }
        }

        public async Task UnassignAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, Int32[] partitionIndice)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.UnassignAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex, partitionIndice);
            }
        }

        public async Task RemoveAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                await alarmControllerRPC.RemoveAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex);
            }
        }

        public async Task UpdateAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, String label, String value)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // The label and the value are always sent together, so a caller changing only one
                // must still supply the current other.
                await alarmControllerRPC.UpdateAccessCodeAsync(panel.IntegrationId, accessCode.SystemIndex, label, value);
            }
        }

        public async Task SetAccessCodeAttributesAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, AccessCodeAttributes permission)
        {
            if (_renbelixServer.TryGetRPC(out IWebToAlarmLink alarmControllerRPC))
            {
                // The attribute set is forwarded whole, replacing rather than merging is decided
                // by the link.
                await alarmControllerRPC.SetAccessCodeAttributesAsync(panel.IntegrationId, accessCode.SystemIndex, permission);
            }
        }
    }
}
