/*
 * Every command names its target panel link by integrationId. Partitions, zones, outputs and
 * access codes within that panel are addressed by integer index. All members are asynchronous, and
 * only CanUseKeypad returns a value; the rest just complete.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;

namespace App.RENBELIXServer.WebToRENBELIX
{
    public interface IWebToAlarmLink
    {
        /// <summary>
        /// Needs only the link id, with no partition or zone index.
        /// </summary>
        Task DisconnectPanel(string integrationId);
        Task UpdateMasterCode(string integrationId, string code);
        Task WritePartitionLabel(string integrationId, int partitionIndex, string label);
        Task WriteZoneLabel(string integrationId, int partitionIndex, int zoneIndex, string label);
        Task ArmPartitionAsync(string integrationId, int partitionIndex, AlarmArmState state);
        Task DisarmPartitionAsync(string integrationId, int partitionIndex);
        Task ActivateCommandOutputAsync(string integrationId,int partitionIndex, int outputIndex, ToggleState state);
        Task ActivateAlarmAsync(string integrationId, int partitionIndex, ActivateAlarmType type);
        Task SilenceAlarmAsync(string integrationId, int partitionIndex);
        Task SetDoorChimeStateAsync(string integrationId, int partitionIndex, ToggleState state);
        Task RefreshAlarmPartition(string integrationId, int partitionIndex);
        Task BypassZoneAsync(string integrationId, int partitionIndex, int zoneIndex, bool state);
        Task SetZoneBypassEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state);
        Task SetZoneChimeFunctionEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state);
        Task ResetDuress(string integrationId, int partitionIndex);
        Task RefreshAlarmZone(string integrationId, int partitionIndex, int zoneIndex);
        /// <summary>
        /// Takes no index; the access-code methods after it all address an existing code by
        /// accessCodeIndex.
        /// </summary>
        Task AddAccessCodeAsync(string integrationId, string name, string value);
        /// <summary>
        /// A single call covers several partitions through the index array.
        /// </summary>
        Task AssignAccessCodeAsync(string integrationId, int accessCodeIndex, int[] partitionIndice);
        Task UnassignAccessCodeAsync(string integrationId, int accessCodeIndex, int[] partitionIndice);
        Task RemoveAccessCodeAsync(string integrationId, int accessCodeIndex);
        Task UpdateAccessCodeAsync(string integrationId, int accessCodeIndex, string label, string value);
        Task SetAccessCodeAttributesAsync(string integrationId, int accessCodeIndex, AccessCodeAttributes permission);
        /// <summary>
        /// The only query in the contract; it returns a flag rather than changing the panel.
        /// </summary>
        Task<bool> CanUseKeypad(string integrationId );
        Task KeyPressed(string integrationId, int partitionIndex, AlarmKeypad key);
        Task SendMessage(string message);
    }
}
