/*
 * Contract for pushing realtime notices to connected administrators, scoped by tenant and usually
 * by customer and partition. It covers panel and gateway connection changes, table and firmware
 * update progress, lock and credential status, and raw card reads. Every member returns a Task
 * except HasConnections, which answers synchronously for one tenant.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers;

public interface IRealtimeNotificationReporter
{
    Task NotifyAdministrator(Guid tenantId, int administratorId, string content);
    Task NotifyAllAdministrators(Guid tenantId, int customerId, int partitionId, string content);
    Task PanelConnected(IGen1PanelSession panelSession, bool requiresFirmwareUpdate);
    Task AlarmPanelConnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id);
    Task EngageGatewayConnected(Guid TenantId, int PartitionId, string MacAddress, int CustomerId, bool requiresFirmwareUpdate);
    Task EngageGatewayDisonnected(Guid TenantId, int PartitionId, string MacAddress, int CustomerId, bool requiresFirmwareUpdate);
    Task PanelDisconnected(IGen1PanelSession panelSession);
    Task AlarmPanelDisconnected(Guid tenantId, int partitionId, int customerId, string intregationId, int id);
    /// <summary>
    /// isError and isComplete default to false, so an ordinary progress message needs neither
    /// argument.
    /// </summary>
    Task TableUpdateStatus(Guid tenantId, int customerId, int partitionId, string macAddress, string message, bool isError = false, bool isComplete = false);
    Task TableUpdateStatusAll(Guid tenantId, string macAddress, string message, bool isError = false, bool isComplete = false);
    Task EvoStatusRefreshProgress(Guid tenantId, int completed, int total, string currentName, bool isComplete, bool cancelled);
    Task EvoCredentialStatus(Guid tenantId, IReadOnlyList<EvoSaffireCredentialStatus> statuses);
    bool HasConnections(Guid tenantId);
    Task FirmwareStatus(Guid tenantId, int customerId, bool outOfDate);
    Task FirmwareUpdate(Guid tenantId, int customerId, int partitionId, uint panelId, string status, double percent);
    Task LDAPConflictMessage(int customerId, int conflictCount);
    Task UnknownPanelConnected(Guid tenantIdConfig, int unknownPanelCount);
    Task UninstalledPanelConnected(Guid tenantIdConfig, int customerId, int partitionId, int panelId);
    Task AddOrUpdateNotificationStyle(Guid tenantIdConfig, int customerId, NotificationStyle style, Administrator administrator);
    Task AddOrUpdateNotificationStyle(Guid tenantIdConfig, int customerId, NotificationStyle style);
    Task SchlageLockStatus(
        Guid tenantId, string statusId,
        int partitionId, int customerId,
        bool opener, bool strike,
        bool isOverride,
        string engageStatus,
        DoorTimeZoneMode? timeZone,
        DoorStatus? doorStatus);
    /// <summary>
    /// The compiler tells this apart from the MAC-based EngageGatewayConnected by its parameter
    /// types: a string serial in second place, then a connection flag and a nullable lock state.
    /// </summary>
    Task EngageGatewayConnected(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, bool? LockConnected);
    /// <summary>
    /// Addressed by connection id rather than tenant. siteCode and cardNumber are nullable, so a
    /// read can be sent with only its raw data and bit count.
    /// </summary>
    Task SendRawCardRead(
        string connectionId,
        int panelId,
        int readerId,
        ushort? siteCode,
        uint? cardNumber,
        string data,
        int numOfBits);
    Task ObsidianConnected(Guid tenantId, bool connected);
}
