/*
 * Looks up the action-plan triggers set up for an event source in a given state, per tenant, and
 * lets callers drop a tenant's cached triggers one source kind at a time. Device lookups are keyed
 * on partition, site, panel and device ids plus that device's trigger-state enum. Alarm, camera,
 * intercom, login and alert lookups use their own ids. Every lookup returns all matching triggers,
 * except web lookups, which resolve to one.
 */
namespace ProtectorNet.ACE.Server;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Linking.Triggers;
using System.Collections.Generic;

public interface IActionTriggerCachedDataManager
{
    Task<IEnumerable<ActionPlanTrigger>> ReaderAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, ReaderTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> DoorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, DoorTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> FloorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, FloorTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> InputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, InputTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> OutputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, OutputTriggers state);
    /// <summary>
    /// Panel lookups take a controller session in place of the tenant, partition, site and panel
    /// ids that the device lookups pass explicitly.
    /// </summary>
    Task<IEnumerable<ActionPlanTrigger>> PanelAction(IPanelSession session, PanelTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> UserDbAction(Guid tenantId, int partitionId, UserDbTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> LoginAction(Guid tenantId, Administrator administrator, LoginTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> AlarmPanelAction(Guid tenantId, int partitionId, int alarmPanelId, int siteId, AlarmPanelTriggers state);
    /// <summary>
    /// Alarm-server lookups are keyed only by tenant and server id, with no partition or site.
    /// </summary>
    Task<IEnumerable<ActionPlanTrigger>> AlarmServerAction(Guid tenantId, int alarmSeverId, AlarmServerTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> AlarmPartitionAction(Guid tenantId, int partitionId, int alarmPartitionId, int siteId, AlarmPartitionTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> AlarmZoneAction(Guid tenantId, int partitionId, int alarmZoneId, int siteId, AlarmZoneTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> CameraIntegratorAction(Guid tenantId, int partitionId, int cameraIntegratorId, CameraIntegratorTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> IntercomAction(Guid tenantId, int partitionId, int intercomId, IntercomTriggers state);
    Task<IEnumerable<ActionPlanTrigger>> CameraAction(Guid tenantId, int partitionId, int cameraId, CameraTriggers state);
    /// <summary>
    /// A route and request type pair resolves to a single trigger, not a collection.
    /// </summary>
    Task<ActionPlanTrigger> WebAction(Guid tenantId, string route, HttpRequestType requestType);
    Task<IEnumerable<ActionPlanTrigger>> AlertAction(Guid tenantId, int partitionId, AlertTriggers state);
    /// <summary>
    /// Each ClearAll method drops one source category for one tenant and returns nothing, so it
    /// runs synchronously.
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
    void ClearAllCameraIntegrator(Guid tenantId);
    void ClearAllCamera(Guid tenantId);
    void ClearAllWeb(Guid tenantId);
    void ClearAllAlert(Guid tenantId);
}
