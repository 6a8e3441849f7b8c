/*
 * Defines notifications raised toward the web server: gateway connect and disconnect, gateway
 * audit and event processing, reporting of unknown gateways, and lock status, commissioning,
 * connection-loss and tamper updates. Gateways are named by serial number and locks by link id,
 * and every member returns a Task.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageWebServerLink
    {
        Task EngageGatewayConnectedNotification(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, SchlageGateway Gateway);
        Task EngageGatewayDisconnectedNotification(Guid tenantId, string serialNumber, PanelDisconnectionReason disconnectionReason);
        Task GatewayAuditProcess(string gatewaySerialNumber, EngageEventMessage message);
        Task AddUnknownGateway(string gatewaySerialNumber, string IPAdress, Guid TenantId);
        Task EngageAuditProcessing(System.Guid tenantId, EngageAuditWrapper engageAudit);
        /// <summary>
        /// Override type, time zone mode and door-open state are nullable, so an update can carry
        /// only the locked flag.
        /// </summary>
        Task LockStatusUpdate(Guid tenantId, SchlageGateway gateway, SchlageLock door, bool locked, OverrideType? overrideType, DoorTimeZoneMode? timeZoneMode, bool? DoorOpen);
        Task EngageLockComissioned(Guid tenantId, string linkId, string gatewaySerialNumber);
        Task EngageLockLostConnection(Guid tenantId, string linkId, string gatewaySerialNumber);
        Task EngageLockTamperStatus(Guid tenantId, string linkId, string gatewaySerialNumber, bool tampered);
    }
}
