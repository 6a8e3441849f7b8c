/*
 * Contract through which the panel side reports to the web side. Connect, disconnect, notification
 * and keypad-text calls come first. Triggers follow at panel, partition and zone level, addressed
 * by panel id plus the panel's own partition or zone index. Status updates pass raw string
 * name-value dictionaries. Last come stored-event processing and a panel lookup by integration id.
 */
using ProtectorNet.Alarm.Abstract.RENBELIXInterfaces;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;

namespace ProtectorNet.Alarm.Abstract
{
    /// <summary>
    /// Every member is asynchronous. Only UpdatePartitionStatus returns a result, a bool that its
    /// doc ties to whether the partition is new.
    /// </summary>
    public interface IAlarmToWebLink
    {

        #region Panel methods
        /// <summary>
        /// partitionId is a separate value from the alarm partition index; UpdatePartitionStatus
        /// takes both of them.
        /// </summary>
        Task PanelConnected(Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId);
        /// <summary>
        /// Takes the same arguments as PanelConnected, so both ends of a connection identify the
        /// panel the same way.
        /// </summary>
        Task PanelDisconnected(Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId);
        /// <summary>
        /// No panel id is passed here apart from the one inside the event. The event's
        /// AlarmPanelId, AlarmPartitionId and AlarmZoneId give the scope.
        /// </summary>
        Task ProcessNotification(Guid tenantId, int partitionId, int customerId, AlarmEvent notification);
        /// <summary>
        /// Keypad text is addressed by panel id alone, with no tenant partition or integration id.
        /// </summary>
        Task UpdateKeypadText(Guid tenantId, int alarmPanelId, string keypadText);
        #endregion

        /// <summary>
        /// Triggers an alarm panel
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="alarmPanelId"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        Task TriggerAlarmPanel(Guid tenantId, int alarmPanelId, AlarmPanelTriggers trigger);
        /// <summary>
        /// Triggers an alarm partition
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="alarmPanelId"></param>
        /// <param name="partitionIndex"></param>
        /// <param name="trigger"></param>
        /// <param name="sources"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        Task TriggerAlarmPartition(Guid tenantId, int alarmPanelId, int partitionIndex, AlarmPartitionTriggers trigger, AlarmSource[] sources, string user);

        /// <summary>
        /// Triggers an alarm zone
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="alarmPanelId"></param>
        /// <param name="zoneIndex"></param>
        /// <param name="trigger"></param>
        /// <param name="sources"></param>
        /// <returns></returns>
        Task TriggerAlarmZone(Guid tenantId, int alarmPanelId, int zoneIndex, AlarmZoneTriggers trigger, AlarmSource[] sources);
        /// <summary>
        /// Updates alarm panel status
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="alarmPanelId"></param>
        /// <param name="partitionId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        Task UpdatePanelStatus(Guid tenantId, int alarmPanelId, int partitionId, string integrationId, Dictionary<string, string> state);
        /// <summary>
        /// Updates alarm partition status
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="alarmPanelId"></param>
        /// <param name="partitionId"></param>
        /// <param name="partitionIndex"></param>
        /// <param name="state"></param>
        /// <returns>False if its a new partition</returns>
        Task<bool> UpdatePartitionStatus(Guid tenantId, int alarmPanelId, int partitionId, string integrationId, int partitionIndex, Dictionary<string, string> state);

        /// <summary>
        /// Updates alarm zone status
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="alarmPanelId"></param>
        /// <param name="partitionId"></param>
        /// <param name="zoneIndex"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        Task UpdateZoneStatus(Guid tenantId, int alarmPanelId, int partitionId, string integrationId, int zoneIndex, Dictionary<string, string> state);

        /// <summary>
        /// Processes an alarm storage event
        /// </summary>
        /// <returns></returns>
        Task ProcessEvent(Guid Id, Guid TenantId, DateTime EventTime, int HCPartitionId, string IntegrationId, int AlarmPanelId, int CustomerId, string MessageType, AlarmEvent Message);

        /// <summary>
        /// Looks up a panel by integration id rather than by the numeric panel id used elsewhere,
        /// and returns the panel contract with its codes.
        /// </summary>
        Task<IDSCAlarmPanel> GetAlarmPanel(string integrationId);
    }
}
