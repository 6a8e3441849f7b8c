/*
 * Declares the operations on connected lock gateways. They track which gateways are connected,
 * list and link locks, configure gateways and locks, read and drive lock state, apply door
 * overrides and queue database updates. A gateway is named by a gatewayReference string and a lock
 * on it by a linkId, and most calls are scoped by a tenant Guid. Connection handling as a whole
 * goes through ConnectionLocked, AllowConnections and the Disconnect calls.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageGatewayLink
    {
        /// <summary>
        /// The only member here that is synchronous and returns void, so callers cannot await its
        /// completion.
        /// </summary>
        void OnAddEdgeDevice(SchlageLock door, SchlageGateway gateway, Guid tenantId);
        Task UpdateLockTime(SchlageLock door, SchlageGateway gateway, Guid tenantId);
        Task<string> GetLocksetSbStatus(string linkId, string gatewayRef);
        /// <summary>
        /// partitionIds defaults to null, which lets callers omit a partition filter; ConnectedAll
        /// has the same shape.
        /// </summary>
        Task<IEnumerable<string>> Connected(Guid tenantId, IEnumerable<int> partitionIds = null);
        Task<IEnumerable<string>> ConnectedAll(Guid tenantId, IEnumerable<int> partitionIds = null);

        Task<bool> ConnectionLocked();

        Task<string> GatewayLog(string gatewayReference);

        Task TimeoutGateway(Guid tenantId, string gatewayReference, int minutes);

        Task<string> GatwaySessionEdgeDeviceStatus(string gatewayReference, string action, string deviceSerialNumber, string currentStatus, string linkId);
        Task<bool> GatewaySessionEdgeDeviceConnectionStatus(string gatewayReference, string linkId);
        Task<bool> IsGatewayConnected(Guid tenantId, string gatewayReference);
        Task<bool> IsGatewayConnectionOpen(Guid tenantId, string gatewayReference);
        Task<bool> IsGatewayWaitingForDB(string gatewayReference);

        /// <summary>
        /// ScanList and LinkList return a gateway's scan and link lists. After PostEdgeDevice adds
        /// a lock by deviceId, the calls below address locks by linkId.
        /// </summary>
        Task<ScanGatewayResponse> ScanList(Guid tenantId, string gatewayReference);
        Task<GatewayLinkListResponse> LinkList(Guid tenantId, string gatewayReference);
        Task<GatewayDeviceInfoResponse> GatewayDeviceInfo(Guid tenantId, string gatewayReference);
        Task<LocksetDateTimeInfoResponse> LocksetDateTimeInfo(string linkId, string gatewayReference);
        Task<AddingEdgeDeviceToGatewayResponse> PostEdgeDevice(Guid tenantId, string gatewayReference, string deviceId);
        Task<string> UnlinkEdgeDevice(Guid tenantId, string gatewayReference, string linkId);
        Task<string> EditEdgeDeviceName(Guid tenantId, string gatewayReference, string linkId, string newName);
        Task<EdgeDeviceParams> GetEdgeDeviceParams(Guid tenantId, string gatewayReference, string linkId);
        Task ConfigEdgeDevice(Guid tenantId, string gatewayReference, string linkId, EngageConfigBody requestBody);
        Task ConfigGateway(Guid tenantId, string gatewayReference, EngageGatewayConfig requestBody);
        Task ConfigGatewayDeviceFirmware(Guid tenantId, string gatewayReference, EdgeDeviceFirmwareUpdateConfig requestBody);
        Task<EdgeDeviceStatus> GetLockStatus(Guid tenantId, string gatewayReference, string linkId);
        /// <summary>
        /// Unlike the other status calls, this one is keyed by lock serial numbers instead of a
        /// gateway and link, and it returns a string-to-string map.
        /// </summary>
        Task<Dictionary<string, string>> SendLockStatus(Guid tenantId, List<string> serialNumbers);
        Task<AllEdgeDeviceStatus> GetAllLockStatus(Guid tenantId, string gatewayReference);
        Task EdgeDeviceLockControl(Guid tenantId, string gatewayReference, string linkId, EngageLockState requestBody);
        /// <summary>
        /// isOverride defaults to false, so plain pulses need not pass it.
        /// </summary>
        Task EdgeDeviceLockPulseControl(Guid tenantId, string gatewayReference, string linkId, EngageLockState requestBody, bool isOverride = false);
        /// <summary>
        /// Takes a batch of doors as a string-to-string map, with one OverrideTypes value and one
        /// DoorTimeZoneMode for the whole call.
        /// </summary>
        Task OverrideDoors(Guid tenantId, Dictionary<string, string> schlageOverrideDoors, OverrideTypes type, DoorTimeZoneMode mode);


        Task WaitRequest(string Event, string gatewayReference);
        Task WaitRequestNew(string Event, string gatewayReference);
        Task Disconnect();

        Task DisconnectGateway(string gatewayReference);

        Task DisconnectAllGateways(Guid tenantId);

        Task AllowConnections();

        /// <summary>
        /// ClearDatabaseUpdates, QueueDatabaseUpdate and GetActiveDatabaseUpdate handle database
        /// updates per lockset, and the active update is read back by gateway reference.
        /// </summary>
        Task ClearDatabaseUpdates(SchlageLock lockset);
        Task<DatabaseUpdateResponse> QueueDatabaseUpdate(SchlageLock lockset);
        Task<ActiveDatabase> GetActiveDatabaseUpdate(string gatewayReference);
    }
}
