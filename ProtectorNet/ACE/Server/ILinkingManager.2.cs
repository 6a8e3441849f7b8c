/*
 * Declares the asynchronous calls that report events to the linking layer for one tenant. These
 * cover changes on panel inputs, outputs, doors, floors, readers and panels, user database edits,
 * users entering areas, system and timer runs, administrator logins, and alarm panel, partition
 * and zone changes. Every method takes the tenant id first and returns a Task, so callers must
 * await it to see completion or failure.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.ACE.Server
{
    public interface ILinkingManager
    {
        /// <summary>
        /// Each hardware trigger pairs the raw panel event and its session with the resolved site,
        /// panel and device. InputTriggers is a [Flags] enum, so one status value may carry several
        /// bits.
        /// </summary>
        Task TriggerInput(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, IActor device, InputTriggers status);
        Task TriggerOutput(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, IActor device, OutputTriggers status);
        Task TriggerDoor(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, IActor device, DoorTriggers status);
        Task TriggerFloor(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, IActor device, FloorTriggers status);
        /// <summary>
        /// The two TriggerReader overloads differ only in whether the reader belongs to a door or
        /// to an elevator, and user and card both default to null.
        /// </summary>
        Task TriggerReader(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task TriggerReader(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task TriggerPanel(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, ProtectorNet.Db.Site site, HardwarePanel panel, PanelTriggers status);
        /// <summary>
        /// The caller supplies the database context, and opType and opId are optional, defaulting
        /// to null.
        /// </summary>
        Task TriggerDbUser(Guid tenantId, IAdminSession session, MainDatabaseContext db, int customerId, int partitionId, User user, UserDbTriggers triggerType, string opType = null, int? opId = null);
        Task TriggerUserInArea(Guid tenantId, IPanelSession session, int customerId, int partitionId, User user, Area area = null);

        Task TriggerSystem(
            Guid tenantId,
            int customerId,
            int partitionId,
            int actionPlanId,
            ACELogLevel logLevel,
            SystemTriggers triggerType,
            Dictionary<string, object> sessionVariables = null);

        /// <summary>
        /// This matches the previous TriggerSystem but also takes the administrator session, and
        /// sessionVariables defaults to null in both.
        /// </summary>
        Task TriggerSystem(
            Guid tenantId,
            IAdminSession session,
            int customerId,
            int partitionId,
            int actionPlanId,
            ACELogLevel logLevel,
            SystemTriggers triggerType,
            Dictionary<string, object> sessionVariables = null);

        Task TriggerLogin(Guid tenantId, Administrator administrator, LoginTriggers status);
        Task TriggerAlarmPanel(Guid tenantId, int customerId, int partitionId, ProtectorNet.Db.Site site, AlarmPanel alarmPanel, AlarmPanelTriggers status);

        /// <summary>
        /// alarmTypes carries an array of alarm sources with the partition status, and the zone
        /// overload below takes the same array.
        /// </summary>
        Task TriggerAlarmPartition(Guid tenantId, int customerId, int partitionId, ProtectorNet.Db.Site site, AlarmPartition alarmPartition, AlarmPartitionTriggers status, ProtectorNet.Alarm.Abstract.Enums.AlarmSource[] alarmTypes);
        Task TriggerAlarmZone(Guid tenantId, int customerId, int partitionId, ProtectorNet.Db.Site site, AlarmZone alarmZone, AlarmZoneTriggers status, ProtectorNet.Alarm.Abstract.Enums.AlarmSource[] alarmTypes);
    }
}
