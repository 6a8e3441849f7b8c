/*
 * Finds the action plan triggers that apply when a reader, door, floor, input, output, panel, user
 * database, login or alarm object reaches a given state. Stored entries are cleared one kind at a
 * time per tenant.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.ACE.Server
{
    public interface IActionTriggerCachedDataManager
    {
        /// <summary>
        /// Device lookups key on tenant, partition, site, panel and device id, plus the state enum
        /// of that device kind.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> ReaderAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, ReaderTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> DoorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, DoorTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> FloorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, FloorTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> InputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, InputTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> OutputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, OutputTriggers state);
        /// <summary>
        /// The panel lookup takes the panel session in place of the numeric ids.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> PanelAction(IPanelSession session, PanelTriggers state);
        /// <summary>
        /// User database triggers key only on tenant and partition; login triggers key on tenant
        /// and the administrator.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> UserDbAction(Guid tenantId, int partitionId, UserDbTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> LoginAction(Guid tenantId, Administrator administrator, LoginTriggers state);

        /// <summary>
        /// Alarm lookups key on tenant, partition and the alarm panel, partition or zone id.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> AlarmPanelAction(Guid tenantId, int partitionId, int alarmPanelId, AlarmPanelTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> AlarmPartitionAction(Guid tenantId, int partitionId, int alarmPartitionId, AlarmPartitionTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> AlarmZoneAction(Guid tenantId, int partitionId, int alarmZoneId, AlarmZoneTriggers state);

        /// <summary>
        /// Each clear method takes only a tenant id, naming no device, site or partition.
        /// </summary>
        void ClearAllReader(Guid tenantId);
        void ClearAllDoor(Guid tenantId);
        void ClearAllFloor(Guid tenantId);
        void ClearAllInput(Guid tenantId);
        void ClearAllOutput(Guid tenantId);
        void ClearAllPanel(Guid tenantId);
        void ClearAllUserDb(Guid tenantId);
        void ClearAllLogin(Guid tenantId);

        void ClearAllAlarmPanel(Guid tenantId);
        void ClearAllAlarmPartition(Guid tenantId);
        void ClearAllAlarmZone(Guid tenantId);

    }
}
