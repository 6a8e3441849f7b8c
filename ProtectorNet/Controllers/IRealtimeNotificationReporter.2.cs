/*
 * Every member returns a Task. Every member takes a tenant Guid as its first parameter, except the
 * two panel-session methods and LDAPConflictMessage.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Provides convienence methonds for "reporting" certain events back to the client
    /// </summary>
    public interface IRealtimeNotificationReporter
    {
        Task NotifyAdministrator(Guid tenantId, int administratorId, string content);

        Task NotifyAllAdministrators(Guid tenantId, int customerId, int partitionId, string content);

        /// <summary>
        /// Connect and disconnect for Gen1 panels take the session itself, while the alarm panel
        /// variants take ids and an integration id string.
        /// </summary>
        Task PanelConnected(IGen1PanelSession panelSession, bool requiresFirmwareUpdate);

        Task AlarmPanelConnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id);

        /// <summary>
        /// This overload takes a MAC address and a firmware flag. The overload further down takes a
        /// serial number and connection flags in a different parameter order, so positional
        /// arguments must match the intended overload.
        /// </summary>
        Task EngageGatewayConnected(
            Guid TenantId,
            int PartitionId,
            string MacAddress,
            int CustomerId,
            bool requiresFirmwareUpdate);

        Task EngageGatewayDisonnected(
            Guid TenantId,
            int PartitionId,
            string MacAddress,
            int CustomerId,
            bool requiresFirmwareUpdate);

        Task PanelDisconnected(IGen1PanelSession panelSession);

        Task AlarmPanelDisconnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id);

        /// <summary>
        /// isError and isComplete default to false, so a call that passes only the message reports
        /// neither an error nor completion.
        /// </summary>
        Task TableUpdateStatus(
            Guid tenantId,
            int customerId,
            int partitionId,
            string macAddress,
            string message,
            bool isError = false,
            bool isComplete = false);

        Task FirmwareStatus(
            Guid tenantId,
            int customerId,
            bool outOfDate);

        Task FirmwareUpdate(
            Guid tenantId,
            int customerId,
            int partitionId,
            uint panelId,
            string status,
            double percent);

        /// <summary>
        /// This is the only member with no tenant Guid or session; it is addressed by customer id
        /// alone.
        /// </summary>
        Task LDAPConflictMessage(
            int customerId,
            int conflictCount);

        Task UnknownPanelConnected(
            Guid tenantIdConfig,
            int unknownPanelCount);

        Task UninstalledPanelConnected(
            Guid tenantIdConfig,
            int customerId,
            int partitionId,
            int panelId);

        /// <summary>
        /// The two overloads differ only by the Administrator argument.
        /// </summary>
        Task AddOrUpdateNotificationStyle(
            Guid tenantIdConfig,
            int customerId,
            NotificationStyle style,
            Administrator administrator);

        Task AddOrUpdateNotificationStyle(
            Guid tenantIdConfig,
            int customerId,
            NotificationStyle style);

        /// <summary>
        /// timeZone and doorStatus are nullable, so a lock status can be sent without either of
        /// them.
        /// </summary>
        Task SchlageLockStatus(
            Guid tenantId,
            string statusId,
            int partitionId,
            int customerId,
            bool opener,
            bool strike,
            bool isOverride,
            string engageStatus,
            DoorTimeZoneMode? timeZone,
            DoorStatus? doorStatus
            );

        Task EngageGatewayConnected(
            Guid tenantId,
            string serialNumber,
            int partitionId,
            int customerId,
            bool Connected,
            bool? LockConnected);

    }
}
