/*
 * Declares the notifications raised from the web-server side: gateway connect and disconnect,
 * audit and event messages, lock status and tamper changes, lock commissioning and database-update
 * progress. Each one is asynchronous, and most carry the tenant Guid and a gateway serial number.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageWebServerLink
    {
        Task EngageLinkConnectionEnded();

        Task EngageGatewayConnectedNotification(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, SchlageGateway Gateway);

        Task EngageGatewayDisconnectedNotification(Guid tenantId, string serialNumber, PanelDisconnectionReason disconnectionReason);

        Task GatewayAuditProcess(string gatewaySerialNumber, EngageEventMessage message);

        Task AddUnknownGateway(string gatewaySerialNumber, string IPAdress,Guid TenantId);

        Task EngageAuditProcessing(Guid tenantId, EngageAuditWrapper engageAudit);

        /// <summary>
        /// The override type, time-zone mode and door-open flag are nullable, so a caller can
        /// report lock state without them.
        /// </summary>
        Task LockStatusUpdate(Guid tenantId, SchlageGateway gateway, SchlageLock door, bool locked, OverrideType? overrideType, DoorTimeZoneMode? timeZoneMode, bool? DoorOpen);

        Task EngageLockComissioned(Guid tenantId, string linkId, string gatewaySerialNumber);

        Task EngageLockLostConnection(Guid tenantId, string linkId, string gatewaySerialNumber);

        Task EngageLockTamperStatus(Guid tenantId, string linkId, string gatewaySerialNumber, bool tampered);

        /// <summary>
        /// percent carries progress; isError and isComplete default to false, so plain progress
        /// reports can omit them.
        /// </summary>
        Task DatabaseUpdateStatus(Guid tenantId, int customerId, int partitionId, string locksetSerialShort, string message, int percent, bool isError = false, bool isComplete = false);

    }
}
