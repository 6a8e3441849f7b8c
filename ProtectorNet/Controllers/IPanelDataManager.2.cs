/*
 * Declares the asynchronous lookups and updates that panel handling uses against stored
 * configuration. Every call is scoped by a tenant Guid, except UpdatePanelConnectionInfo, which
 * takes a panel session. Most Find methods declare nullable results, so callers must handle a
 * missing door, panel, card, site or user as null. Several lookups take a skipCache flag, and
 * ClearCacheEntry drops a named entry for one tenant.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers
{
    public interface IPanelDataManager
    {
        Task<bool> HasDoorsSupportingAPB(Guid tenantId, int panelId);

        /// <summary>
        /// This takes the panel id as uint, unlike the int panel ids elsewhere in this interface,
        /// so int ids need a cast here.
        /// </summary>
        Task<IEnumerable<MonitoredDoorWithPanelConfig>> FindMonitoredDoorsForPanel(Guid tenantId, uint panelId);

        /// <summary>
        /// The camera checks return a non-nullable ICameraDeviceReturn, unlike the Find methods.
        /// </summary>
        Task<ICameraDeviceReturn> HasCameraForDoor(Guid tenantId, int doorId);

        Task<ICameraDeviceReturn> HasCameraForElevator(Guid tenantId, int elevatorId);

        Task<ICameraDeviceReturn> HasCameraForFloor(Guid tenantId, int floorId);

        Task<ICameraDeviceReturn> HasCameraForReader(Guid tenantId, int readerId);

        // Miscellaneous queries.

        //these are one-off queries and best not to cache earlier query results
        Task<Card?> FindCard(Guid tenantId, int partitionId, int siteCode, uint cardnum, bool includeUser = false);

        Task<Site?> FindSite(Guid tenantId, int siteId, bool skipCache = false);

        Task<User?> FindUser(Guid tenantId, int userId);

        Task<string?> FindNameOfCrisisLevel(Guid tenantId, int panelId, int level);

        Task<PanelRelayConfiguration?> FindRelay(Guid tenantId, int panelId, int relayIndex);

        Task<PanelInputConfiguration?> FindInput(Guid tenantId, int panelId, int inputIndex);

        Task<DoorBase?> FindMonitoredDoorForInput(Guid tenantId, PanelInputConfiguration inputConfig);

        Task<Reader?> FindReader(Guid tenantId, int readerId);

        Task<DoorBase?> FindDoor(Guid tenantId, int panelId, int indexOnPanel);

        Task<DoorBase?> FindDoorById(Guid tenantId, int doorId);

        Task<SchlageLock?> FindSchlageDoor(Guid tenantId, string deviceId);

        Task<DoorBase?> FindDoorByReader(Guid tenantId, int panelId, int readerId);

        Task<Customer?> FindCustomer(Guid tenantId, int customerId);

        /// <summary>
        /// skipCache defaults to false here, as it does in FindSite and FindPanelByMac.
        /// </summary>
        Task<HardwarePanel?> FindPanel(Guid tenantId, int panelId, bool skipCache = false);

        Task<bool> IsRegistered(Guid tenantId, string macAddress);

        Task<IEnumerable<Card>?> FindCardsForUser(Guid tenantId, int userId);

        /// <summary>
        /// By default the site is included, deleted panels are excluded and cached results are
        /// allowed; pass any flag by name to change it.
        /// </summary>
        Task<HardwarePanel?> FindPanelByMac(Guid tenantId, string macAddress, bool includeSite = true, bool includeDeleted = false, bool skipCache = false);

        Task<Area?> FindArea(Guid tenantId, int siteId, int areaNum);

        Task<Floor?> FindFloor(Guid tenantId, int panelId, int relayIndex);

        Task<Floor?> FindFloorById(Guid tenantId, int floorId);

        Task<Elevator?> FindElevator(Guid tenantId, int panelId, int elevatorIndex);

        Task<Elevator?> FindElevatorByReader(Guid tenantId, int panelId, int readerId);

        void ClearCacheEntry(Guid tenantId, string name);

        /// <summary>
        /// This is the only member taking a session instead of a tenant Guid. It records the
        /// connect time, firmware version, an out-of-date flag and the IP address together.
        /// </summary>
        Task UpdatePanelConnectionInfo(IGen1PanelSession session, int panelId, DateTime connectTime, FirmwareVersion firmwareVersion, bool firmwareOutOfDate, string ipAddress);

        Task UpdateAESKey(Guid tenantId, int panelId, string key);

        Task<IEnumerable<int>> FindLicensedPanels(Guid tenantId, int customerId);
    }
}
