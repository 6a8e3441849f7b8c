/*
 * This is the entry point through which event sources report what happened. Each Trigger method
 * takes the source's context objects and a trigger-state value, and returns a task for the
 * handling. Panel-device methods carry the raw panel event, the controller session, the site and
 * the panel. Alarm, camera and intercom methods take their integration sessions. Web triggers
 * carry a route, a request type and parameters. The state parameters use the same enums that the
 * trigger cache lookups are keyed on.
 */
namespace ProtectorNet.ACE.Server;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Linking.Triggers;

public interface ILinkingManager
{
    Task TriggerInput(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status);
    Task TriggerOutput(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status);
    Task TriggerDoor(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status);
    Task TriggerFloor(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status);
    /// <summary>
    /// This reader overload is for door readers. User and card default to null, so events with no
    /// resolved user or card can still be reported.
    /// </summary>
    Task TriggerReader(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User? user = null, Card? card = null);
    /// <summary>
    /// Same as the door-reader overload, but for elevator readers; the two differ only in the
    /// Elevator parameter type.
    /// </summary>
    Task TriggerReader(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User? user = null, Card? card = null);
    Task TriggerPanel(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, PanelTriggers status);
    /// <summary>
    /// Takes the database context the user change was made in, plus an optional operation type and
    /// id.
    /// </summary>
    Task TriggerDbUser(Guid tenantId, IAdminSession session, MainDatabaseContext db, int customerId, int partitionId, User user, UserDbTriggers triggerType, string? opType = null, int? opId = null);
    /// <summary>
    /// Area is optional, so the call can carry only the user.
    /// </summary>
    Task TriggerUserInArea(Guid tenantId, IPanelSession session, int customerId, int partitionId, User user, Area? area = null);
    /// <summary>
    /// System triggers name a specific action plan by id and a log level. Session variables are
    /// optional.
    /// </summary>
    Task TriggerSystem(Guid tenantId, int customerId, int partitionId, int actionPlanId, ACELogLevel logLevel, SystemTriggers triggerType, Dictionary<string, object>? sessionVariables = null);
    /// <summary>
    /// Same as the previous overload, but it also passes an admin session.
    /// </summary>
    Task TriggerSystem(Guid tenantId, IAdminSession session, int customerId, int partitionId, int actionPlanId, ACELogLevel logLevel, SystemTriggers triggerType, Dictionary<string, object>? sessionVariables = null);
    Task TriggerLogin(Guid tenantId, Administrator administrator, LoginTriggers status);
    Task TriggerAlarmPanel(Guid tenantId, int customerId, int partitionId, Site site, AlarmPanel alarmPanel, AlarmPanelTriggers status);
    /// <summary>
    /// Partition triggers also carry the alarm sources involved and a user string.
    /// </summary>
    Task TriggerAlarmPartition(Guid tenantId, int customerId, int partitionId, Site site, AlarmPartition alarmPartition, AlarmPartitionTriggers status, AlarmSource[] alarmTypes, string user);
    Task TriggerAlarmZone(Guid tenantId, int customerId, int partitionId, Site site, AlarmZone alarmZone, AlarmZoneTriggers status, AlarmSource[] alarmTypes);
    /// <summary>
    /// Alarm-server, camera-integrator and camera triggers take an integration session and a
    /// notification in place of a tenant id.
    /// </summary>
    Task TriggerAlarmServers(IDSCSession session, AlarmServerTriggers status, IProcessableNotification notification);
    Task TriggerCameraIntegrator(IRecordingSession session, CameraIntegratorTriggers status, IProcessableNotification notification);
    Task TriggerCamera(IRecordingSession session, Camera camera, CameraTriggers status, IProcessableNotification notification);
    Task TriggerWeb(Guid tenantId, string route, HttpRequestType requestType, WebTrigger triggerParams);
    Task TriggerAlert(Guid tenantId, int partitionId, AlertTriggers status, string message, IAdminSession session, IProcessableNotification notification, string notificationMsg);
    /// <summary>
    /// The call session defaults to null, so intercom events without a call can be reported.
    /// </summary>
    Task TriggerIntercom(IRecordingSession session, IntercomTriggers status, ICallSession callSession = null);
}
