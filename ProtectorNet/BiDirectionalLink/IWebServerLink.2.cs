/*
 * Declares the commands that can be sent to connected panels for an administrator. Every method
 * takes a tenant Guid first and returns void, so no reply comes back through the call itself,
 * including the time that GetPanelTime asks for. Single-panel operations name the panel by a MAC
 * address string. The bulk door, relay, input and floor operations take a dictionary keyed by
 * panel MAC, according to the parameter names, whose values list integer targets on that panel, so
 * one call can reach several panels.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.BiDirectionalLink
{
    public interface IWebServerLink
    {
        void RequestConnectedPanelStatus(Guid tenantId, IAdminSession session);

        void GetPanelTime(Guid tenantId, IAdminSession session, String macAddress);

        void DisconnectPanel(Guid tenantId, IAdminSession session, string macAddress);

        void ResetAllAPB(Guid tenantId, IAdminSession session, string macAddress);

        void PlacePanelIntoFirmwareUpdateMode(Guid tenantId, IAdminSession session, string macAddress);

        void SetCrisisModeOnDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, SecurityLevel crisisLevel);

        /// <summary>
        /// The mode, the override type and the nullable minutes are passed together.
        /// OverrideUnmanagedDoors and OverrideFloors take the same shape with their own mode enums.
        /// </summary>
        void OverrideDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, DoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes);

        void OverrideUnmanagedDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, UnmanagedDoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes);

        void OverrideRelays(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> relaysByPanelMac, RelayOverrideType overrideType);

        void OverrideInputs(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> inputsByPanelMac, InputOverrideType overrideType);

        void ResumeOverriddenDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac);

        void ResumeOverriddenUnmanagedDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac);

        void PulseDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac);

        void PulseUnmanagedDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac);

        /// <summary>
        /// This is the only member without an IAdminSession. It is addressed by customer, site,
        /// panel and reader ids, plus a site code and an unsigned card number.
        /// </summary>
        void SendMobileCredential(Guid tenantId, int customerId, string macAddress, int readerId, int panelId, int siteId, int siteCode, uint cardNumber);

        /// <summary>
        /// The Aperio calls target one door on one panel, chosen by MAC address and door id.
        /// </summary>
        void GetAperioFirmwareVersion(Guid tenantId, IAdminSession session, string macAddress, int doorId);

        void ResetAperioDevice(Guid tenantId, IAdminSession session, string macAddress, int doorId);

        void OverrideFloors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> floorsByPanelMac,
            FloorTimeZoneMode floorTimeZoneMode, OverrideTypes overrideTypes, int? minutes);

        void ResumeOverriddenFloors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> floorsByPanelMac);

        void DisengageEmergencyAlarm(Guid tenantId, IAdminSession session, string macAddress);
    }
}
