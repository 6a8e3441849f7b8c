/*
 * Defines the contract for working with Engage gateways: querying connection state, scanning and
 * linking edge devices, reading and writing device and gateway configuration, controlling locks
 * and pushing credentials. Most members identify a gateway by a string reference, usually paired
 * with a tenant Guid, and per-device members add a link id. PostAddEdgeDeviceTimer, UpdateLockTime
 * and PostCredentials take database lock records instead of references. PostAddEdgeDeviceTimer is
 * the only synchronous member; every other member returns a Task.
 */
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageGatewayLink
    {
        public void PostAddEdgeDeviceTimer(SchlageLock door, SchlageGateway gateway, Guid tenantId);
        public Task UpdateLockTime(SchlageLock door, SchlageGateway gateway, Guid tenantId);
        public Task<IEnumerable<string>> Connected(Guid tenantId);
        /// <summary>
        /// ConnectionLocked, Disconnect and AllowConnections take no gateway or tenant argument,
        /// unlike DisconnectGateway, which names a single gateway.
        /// </summary>
        public Task<bool> ConnectionLocked();
        public Task<string> GatewayLog(string gatewayReference);
        public Task TimeoutGateway(Guid tenantId, string gatewayReference, int minutes);
        /// <summary>
        /// Takes both a device serial number and a link id, together with action and current-status
        /// strings, and returns its result as a string.
        /// </summary>
        public Task<string> GatwaySessionEdgeDeviceStatus(string gatewayReference, string action, string deviceSerialNumber, string currentStatus, string linkId);
        public Task<bool> GatewaySessionEdgeDeviceConnectionStatus(string gatewayReference, string linkId);
        public Task<bool> IsGatewayConnected(Guid tenantId, string gatewayReference);
        public Task<bool> IsGatewayWaitingForDB(string gatewayReference);
        public Task<ScanGatewayResponse> ScanList(Guid tenantId, string gatewayReference);
        public Task<GatewayLinkListResponse> LinkList(Guid tenantId, string gatewayReference);
        public Task<GatewayDeviceInfoResponse> GatewayDeviceInfo(Guid tenantId, string gatewayReference);
        /// <summary>
        /// A device is added by its device id, whereas the later per-device members address it by
        /// link id.
        /// </summary>
        public Task<AddingEdgeDeviceToGatewayRespose> PostEdgeDevice(Guid tenantId, string gatewayReference, string deviceId);
        public Task<string> UnlinkEdgeDevice(Guid tenantId, string gatewayReference, string linkId);
        public Task<string> EditEdgeDeviceName(Guid tenantId, string gatewayReference, string linkId, string newName);
        public Task<EdgeDeviceParams> GetEdgeDeviceParams(Guid tenantId, string gatewayReference, string linkId);
        public Task ConfigEdgeDevice(Guid tenantId, string gatewayReference, string linkId, EngageConfigBody requestBody);
        public Task ConfigGateway(Guid tenantId, string gatewayReference, EngageGatewayConfig requestBody);
        public Task ConfigGatewayDeviceFirmware(Guid tenantId, string gatewayReference, EdgeDeviceFirmwareUpdateConfig requestBody);
        public Task<EdgeDeviceStatus> GetLockStatus(Guid tenantId, string gatewayReference, string linkId);
        /// <summary>
        /// Unlike the other status members, this one takes a tenant and a list of serial numbers
        /// instead of a gateway reference, and returns a string-to-string dictionary.
        /// </summary>
        public Task<Dictionary<string, string>> SendLockStatus(Guid tenantId, List<string> serialNumbers);
        public Task<AllEdgeDeviceStatus> GetAllLockStatus(Guid tenantId, string gatewayReference);
        public Task EdgeDeviceLockControl(Guid tenantId, string gatewayReference, string linkId, EngageLockState requestBody);
        /// <summary>
        /// deleteAll is passed as an int while unlinking is a bool, and no tenant or gateway
        /// reference is given beyond the lock record.
        /// </summary>
        public Task PostCredentials(SchlageLock device, int deleteAll, bool unlinking);
        /// <summary>
        /// Doors arrive as a string-to-string dictionary, with one override type and one time zone
        /// mode supplied for the whole call.
        /// </summary>
        public Task OverrideDoors(Guid tenantId, Dictionary<string, string> schlageOverrideDoors, ProtectorNet.Controllers.Gen1.Abstract.OverrideTypes type, ProtectorNet.Controllers.Gen1.Abstract.DoorTimeZoneMode mode);
        public Task WaitRequest(string Event, string gatewayReference);
        public Task Disconnect();
        public Task DisconnectGateway(string gatewayReference);
        public Task AllowConnections();
        
    }
}
