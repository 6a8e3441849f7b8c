/*
 * Declares the asynchronous contract the automation engine uses to read and change access-control
 * data, so every member returns a Task that callers must await. Device, panel, user and camera
 * lookups are keyed by an IActionContext plus an id, while action-plan, trigger and change members
 * are keyed by an explicit tenant Guid, usually followed by partition, site, panel and device ids.
 * The trigger finders narrow by progressively fewer of these scope ids depending on the kind of
 * source device. Most changes report a bool and most reads return single entities or sequences, so
 * the same implementation serves both the lookup and mutation paths.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Server
{
    public interface ILinkingDataManager
    {
        /// <summary>
        /// Door, reader, floor, input and output lookups all share the DeviceAssociationInfo result
        /// type, so callers can treat any of these devices the same way once found.
        /// </summary>
        Task<DeviceAssociationInfo> FindDoor(
            IActionContext context,
            int doorId);

        Task<DeviceAssociationInfo> FindReader(
            IActionContext context,
            int readerId);

        Task<DeviceAssociationInfo> FindFloor(
            IActionContext context,
            int floorId);

        Task<DeviceAssociationInfo> FindInput(
            IActionContext context,
            int inputId);

        Task<DeviceAssociationInfo> FindOutput(
            IActionContext context,
            int outputId);

        /// <summary>
        /// Takes no partition id, so any partition scoping can only come from the context passed
        /// in.
        /// </summary>
        Task<IEnumerable<HardwarePanel>> FindPanelsByPartition(
            IActionContext context);

        Task<HardwarePanel> FindPanel(
            IActionContext context,
            int panelId);

        /// <summary>
        /// includeCards defaults to false, so callers that need card data must pass true
        /// explicitly.
        /// </summary>
        Task<User> FindUser(
            IActionContext context,
            int userId,
            bool includeCards = false);

        Task<Area> FindArea(
            IActionContext context,
            int areaId);

        Task<Site> FindSite(
            IActionContext context,
            int siteId);

        /// <summary>
        /// This overload is keyed by the action context; the overload below takes a tenant Guid
        /// instead, for callers that have no context, and both default includeIntegrator to false.
        /// </summary>
        Task<ProtectorNet.Db.Camera> FindCamera(
            IActionContext context,
            int cameraId,
            bool includeIntegrator = false);

        /// <summary>
        /// Like FindPanelsByPartition, this takes only the context, so the partition returned is
        /// determined by that context.
        /// </summary>
        Task<Partition> FindPartition(
            IActionContext context);

        Task<ProtectorNet.Db.Camera> FindCamera(
            Guid tenantId,
            int cameraId,
            bool includeIntegrator = false);

        Task<CameraIntegrator> FindCameraIntegrator(
                IActionContext context,
                int integratorId);

        /// <summary>
        /// Returns a plain Task with no success flag, unlike the bool-returning group and trigger
        /// changes further down.
        /// </summary>
        Task DisableUser(
            IActionContext context,
            int userId);

        /*Alarms*/
        Task<RENBELIXAlarmPanel> FindAlarmPanel(
            IActionContext context,
            int alarmPanelId);

        Task<AlarmPartition> FindAlarmPartition(
            IActionContext context,
            int alarmPartitionId);

        Task<AlarmZone> FindAlarmZone(
            IActionContext context,
            int alarmZoneId);

        /*Crisis Level*/
        Task<SecurityLevel> FindCrisisLevel(
            IActionContext context,
            int id);

        /*Action Plan Manager Data*/
        Task<Boolean> HasActionPlan(
                Guid tenantId,
                int partitionId,
                int actionPlanId);

        Task<ActionPlan> FindActionPlan(
            Guid tenantId,
            int id);

        Task<Customer> FindCustomer(
            Guid tenantId,
            int id);

        Task<Customer> FindCustomerByPartition(
            Guid tenantId,
            int partitionId);

        /// <summary>
        /// Floor, input, output, door and reader trigger lookups share the full tenant, partition,
        /// site, panel and device scope, so callers pass all five ids in this order.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindFloorTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int panelId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindInputTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int panelId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindOutputTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int panelId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindDoorTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int panelId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindReaderTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int panelId,
            int deviceId);

        /// <summary>
        /// Panel triggers drop the device id, since the panel itself is the source.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindPanelTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int panelId);

        /// <summary>
        /// Only tenant and partition are taken here, with no site, panel or device narrowing.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindUserDbTriggers(
            Guid tenantId,
            int partitionId);

        /// <summary>
        /// Takes a sysAdmin flag and a list of partition ids rather than a single partition, so one
        /// call can cover several partitions.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindLoginTriggers(
            Guid tenantId,
            bool sysAdmin,
            List<int> partitionIds);

        /// <summary>
        /// Scoped by tenant and device only, with no partition or site id.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindAlarmServerTriggers(
            Guid tenantId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindAlarmPanelTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindAlarmPartitionTriggers(
            Guid tenantId,
            int partitionId,
            int siteId,
            int deviceId);

        /// <summary>
        /// The second parameter is named zoneId where the sibling alarm finders take partitionId,
        /// so positional callers must follow this order.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindAlarmZoneTriggers(
            Guid tenantId,
            int zoneId,
            int siteId,
            int deviceId);

        Task<IEnumerable<ActionPlanTrigger>> FindCameraIntegratorTriggers(
            Guid tenantId,
            int partitionId);

        Task<IEnumerable<ActionPlanTrigger>> FindIntercomTriggers(
            Guid tenantId,
            int partitionId);

        Task<IEnumerable<ActionPlanTrigger>> FindCameraTriggers(
            Guid tenantId,
            int partitionId);

        Task<IEnumerable<ActionPlanTrigger>> FindAlertTriggers(
                Guid tenantId,
                int partitionId);



        /// <summary>
        /// Membership checks take groupId while the add and remove members below take
        /// accessGroupId, both as plain ints.
        /// </summary>
        Task<Boolean> UserInGroup(
            Guid tenantId,
            int userId,
            int groupId);

        Task<Boolean> AddUserToGroup(
            Guid tenantId,
            int userId,
            int accessGroupId);

        Task<Boolean> RemoveUserFromGroup(
            Guid tenantId,
            int userId,
            int accessGroupId);

        /// <summary>
        /// Custom field values are passed and read back as strings, so any typed value must be
        /// converted by the caller.
        /// </summary>
        Task<bool> SetCustomField(
            Guid tenantId,
            int userId,
            int customFieldId,
            string value);

        Task<string> GetCustomField(
            Guid tenantId,
            int userId,
            int customFieldId);

        /// <summary>
        /// Time-zone changes for doors and floors take the partition, the target object and the new
        /// time-zone id, and report the outcome as a bool.
        /// </summary>
        Task<bool> ChangeDoorTimeZone(
            Guid tenantId,
            int partitionId,
            int doorId,
            int doorTimeZoneId);

        Task<bool> ChangeFloorTimeZone(
            Guid tenantId,
            int partitionId,
            int floorId,
            int floorTimeZoneId);

        /// <summary>
        /// Enable and disable take the same tenant, partition and trigger ids, so they form a
        /// matching pair.
        /// </summary>
        Task<bool> DisableTrigger(
            Guid tenantId,
            int partitionId,
            int triggerId);

        Task<bool> EnableTrigger(
            Guid tenantId,
            int partitionId,
            int triggerId);

        /// <summary>
        /// ageInDays is a count of days, scoped to one customer within the tenant.
        /// </summary>
        Task<bool> PurgeNotifications(
            Guid tenantId,
            int customerId,
            int ageInDays);

        /// <summary>
        /// Results are filtered by DoorType as well as customer and partition.
        /// </summary>
        Task<IEnumerable<DoorBase>> GetDoors(
            Guid tenantId,
            int customerId,
            int partitionId,
            DoorType doorType);

        Task<IEnumerable<User>> GetUsersInArea(
            Guid tenantId,
            int customerId,
            int partitionId,
            int areaId);

        /// <summary>
        /// GetUsersInAPG and GetUsersNotInAPG take identical arguments, so the same apgId can be
        /// used to get both sides of the split.
        /// </summary>
        Task<IEnumerable<User>> GetUsersInAPG(
            Guid tenantId,
            int customerId,
            int partitionId,
            int apgId);

        Task<IEnumerable<User>> GetUsersNotInAPG(
            Guid tenantId,
            int customerId,
            int partitionId,
            int apgId);

        Task<IEnumerable<User>> GetUsers(
            Guid tenantId,
            int customerId,
            int partitionId);
        Task<IEnumerable<Area>> GetAreas(
            Guid tenantId,
            int customerId,
            int partitionId,
            int siteId);
        Task<ProtectorNet.Db.Camera> GetCameraForDoor(
            Guid tenantId,
            int customerId,
            int partitionId,
            int doorId);

        /// <summary>
        /// The HasCameraFor* members return an ICameraDeviceReturn rather than a bool, so callers
        /// inspect that object instead of a plain flag.
        /// </summary>
        Task<ICameraDeviceReturn> HasCameraForDoor(
            Guid tenantId,
            int doorId);

        Task<ICameraDeviceReturn> HasCameraForElevator(
                Guid tenantId,
                int elevatorId);

        Task<ICameraDeviceReturn> HasCameraForFloor(
                    Guid tenantId,
                    int floorId);

        Task<ICameraDeviceReturn> HasCameraForReader(
                Guid tenantId,
                int readerId);

        Task<DSRAccessPoint> FindDSRAccessPoint(
                Guid tenantId,
                int doorId);

        /// <summary>
        /// Returns the partition's time zone as a TimeZoneInfo, keyed by tenant and partition.
        /// </summary>
        Task<TimeZoneInfo> GetPartitionTimezone(
               Guid tenantId,
               int partitionId
            );
        /// <summary>
        /// Returns a sequence of tokens for every admin in the tenant, while GetPushTokenForAdmin
        /// below returns a single string for one AdministratorId.
        /// </summary>
        Task<IEnumerable<string>> GetPushTokensForAllAdmins(
                IActionContext context,
                Guid tenantId);
        Task<string> GetPushTokenForAdmin(
                IActionContext context,
                Guid tenantId,
                int AdministratorId);
    }
}
