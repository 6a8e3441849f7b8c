/*
 * Commands sent to an alarm panel, using actor objects. Each method matches a method of
 * IDSCConnection of the same name, which takes the panel's IntegrationId and the SystemIndex of a
 * partition, zone or access code in place of the objects. Some calls pass a partition even where
 * the connection call takes only an index; others, such as UpdateMasterCode or SendMessage, take
 * only the panel. Every method is asynchronous and returns a Task.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Alarm.Abstract.Interfaces
{
    public interface IIxroViamandService
    {
        Task UpdateMasterCode(IAlarmPanel panel, string newCode);
        Task DisconnectPanel(IAlarmPanel panel);

        Task WritePartitionLabel(IAlarmPanel panel, IAlarmPartition partition, string newLabel);
        Task WriteZoneLabel(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, string newLabel);

        Task ArmPartitionAsync(IAlarmPanel panel, IAlarmPartition partition, AlarmArmState state);
        Task DisarmPartitionAsync(IAlarmPanel panel, IAlarmPartition partition);
        Task ActivateCommandOutputAsync(IAlarmPanel panel, IAlarmPartition partition, int outputIndex, ToggleState state);
        Task ActivateAlarmAsync(IAlarmPanel panel, IAlarmPartition partition, ActivateAlarmType type);
        Task SilenceAlarmAsync(IAlarmPanel panel, IAlarmPartition partition);
        Task SetDoorChimeStateAsync(IAlarmPanel panel, IAlarmPartition partition, ToggleState state);

        Task BypassZoneAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, bool state);
        Task SetZoneBypassEnableAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, bool state);
        Task SetZoneChimeFunctionEnableAsync(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone, bool state);

        /// <summary>
        /// The only query here; it returns a bool telling whether the keypad can be used, while the
        /// other methods only act.
        /// </summary>
        Task<bool> CanUseKeypad(IAlarmPanel panel);
        Task KeyPressed(IAlarmPanel panel, IAlarmPartition partition, AlarmKeypad key);

        /// <summary>
        /// Creating a code takes only a name and a value, because the code has no actor or index
        /// yet. The later access-code calls take the IAlarmAccessCode.
        /// </summary>
        Task AddAccessCodeAsync(IAlarmPanel panel, string name, string value);
        /// <summary>
        /// The partitions are given as plain integer indexes, not as IAlarmPartition objects, so
        /// the caller must supply SystemIndex values itself.
        /// </summary>
        Task AssignAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, int[] partitionIndice);
        Task UnassignAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, int[] partitionIndice);
        Task RemoveAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode);
        Task UpdateAccessCodeAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, string label, string value);
        Task SetAccessCodeAttributesAsync(IAlarmPanel panel, IAlarmAccessCode accessCode, AccessCodeAttributes permission);

        Task ResetDuress(IAlarmPanel panel, IAlarmPartition partition);
        Task RefreshAlarmPartition(IAlarmPanel panel, IAlarmPartition partition);
        Task RefreshAlarmZone(IAlarmPanel panel, IAlarmPartition partition, IAlarmZone zone);

        /// <summary>
        /// The acknowledgement names the event by Guid. The connection form,
        /// IDSCConnection.SetMessageACK, takes only that Guid.
        /// </summary>
        Task SetMessageACK(IAlarmPanel panel, Guid eventId);
        Task SendMessage(IAlarmPanel panel, string message);
    }
}
