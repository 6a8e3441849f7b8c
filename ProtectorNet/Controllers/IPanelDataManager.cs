/*
 * Looks up the tenant data the panel server needs, such as cards, users, sites, doors, readers,
 * floors, elevators, relays, inputs and cameras. It also records connection info, AES keys,
 * licensed panels and last access times. Every method is scoped by a tenant id, and several take a
 * skipCache flag; the ClearCache and Invalidate methods drop stored entries. Panel ids appear both
 * as int and as uint, so callers must convert between them.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public interface IPanelDataManager
    {
        Task<bool> HasDoorsSupportingAPB(System.Guid tenantId, int panelId);
        /// <summary>
        /// This lookup takes the panel id as a uint, unlike most lookups here, which take an int.
        /// </summary>
        Task<IEnumerable<MonitoredDoorWithPanelConfig>> FindMonitoredDoorsForPanel(System.Guid tenantId, uint panelId);
        Task<ICameraDeviceReturn> HasCameraForDoor(System.Guid tenantId, int doorId);
        Task<ICameraDeviceReturn> HasCameraForElevator(System.Guid tenantId, int elevatorId);
        Task<ICameraDeviceReturn> HasCameraForFloor(System.Guid tenantId, int floorId);
        Task<ICameraDeviceReturn> HasCameraForReader(System.Guid tenantId, int readerId);
        /// <summary>
        /// The card number is unsigned, the site code and partition are signed ints, and
        /// includeUser defaults to false.
        /// </summary>
        Task<Card> FindCard(System.Guid tenantId, int partitionId, int siteCode, uint cardnum, bool includeUser = false);
        Task<Site> FindSite(System.Guid tenantId, int siteId, bool skipCache = false);
        Task<User> FindUser(System.Guid tenantId, int userId);

        Task<string> FindNameOfCrisisLevel(System.Guid tenantId, int panelId, int level);

        Task<PanelRelayConfiguration> FindRelay(System.Guid tenantId, int panelId, int relayIndex);
        Task<PanelInputConfiguration> FindInput(System.Guid tenantId, int panelId, int inputIndex);
        Task<DoorBase> FindMonitoredDoorForInput(System.Guid tenantId, PanelInputConfiguration inputConfig);

        Task<Reader> FindReader(System.Guid tenantId, int readerId);

        Task<DoorBase> FindDoor(System.Guid tenantId, int panelId, int indexOnPanel);
        Task<DoorBase> FindDoorById(System.Guid tenantId, int doorId);

        Task<SchlageLock> FindSchlageDoor(System.Guid tenantId, string deviceId);
        Task<LocksetIntegrationDoor> FindLocksetIntegrationDoor(System.Guid tenantId, Lockset.Abstract.IntegrationKey integrationType, string deviceId);
        /// <summary>
        /// Unlike its Find counterpart, this method is synchronous and takes only the device id,
        /// with no integration type.
        /// </summary>
        void InvalidateLocksetIntegrationDoor(System.Guid tenantId, string deviceId);
        Task<DoorBase> FindDoorByReader(System.Guid tenantId, int panelId, int readerId);

        Task<Customer> FindCustomer(System.Guid tenantId, int customerId);

        Task<HardwarePanel> FindPanel(System.Guid tenantId, int panelId, bool skipCache=false);
        Task<bool> IsRegistered(System.Guid tenantId, string macAddress);
        Task<IEnumerable<Card>> FindCardsForUser(System.Guid tenantId, int userId);

        /// <summary>
        /// By default the site is included, deleted panels are excluded, and skipCache is false.
        /// </summary>
        Task<HardwarePanel> FindPanelByMac(System.Guid tenantId, string macAddress, bool includeSite = true, bool includeDeleted = false, bool skipCache = false);

        Task<Area> FindArea(System.Guid tenantId, int siteId, int areaNum);

        /// <summary>
        /// This finds a floor by panel and relay index rather than by floor id; FindFloorById
        /// covers the id case.
        /// </summary>
        Task<Floor> FindFloor(System.Guid tenantId, int panelId, int relayIndex);
        Task<Floor> FindFloorById(System.Guid tenantId, int floorId);

        Task<Elevator> FindElevator(System.Guid tenantId, int panelId, int elevatorIndex);
        Task<Elevator> FindElevatorByReader(System.Guid tenantId, int panelId, int readerId);

        /// <summary>
        /// ClearCacheEntry removes one named entry, while ClearCacheStartingWith removes every
        /// entry whose name begins with the given prefix.
        /// </summary>
        void ClearCacheEntry(System.Guid tenantId, string name);
        void ClearCacheStartingWith(System.Guid tenantId, string prefix);

        Task UpdatePanelConnectionInfo(IGen1PanelSession session, int panelId, System.DateTime connectTime, FirmwareVersion firmwareVersion, bool firmwareOutOfDate, string ipAddress);

        Task UpdateAESKey(System.Guid tenantId, int panelId, string key);
        Task<IEnumerable<int>> FindLicensedPanels(System.Guid tenantId, int customerId);
        Task RefreshLicensedPanels(System.Guid tenantId, int customerId);

        Task LastAccessGranted(System.Guid tenantId, int id, System.DateTime eventDate);
        Task LastCardSwiped(System.Guid tenantId, int id, System.DateTime eventDate);
    }
}
