/*
 * Sets out the operations the web side can ask of connected panels: status queries, disconnects,
 * firmware update mode, APB reset, crisis levels, and overrides of doors, relays, inputs and
 * floors. Every call is scoped by a tenant id and returns void, so no result comes back through
 * this interface. Single-panel calls take a MAC address string. Batch calls take a dictionary from
 * panel MAC to a list of integer targets, so one call can reach several panels.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public interface IWebServerLink
    {
        void RequestConnectedPanelStatus(Guid tenantId, IAdminSession session);
        void GetPanelTime(Guid tenantId, string macAddress);
        void DisconnectPanel(Guid tenantId, string macAddress);
        void ResetAllAPB(Guid tenantId, string macAddress);
        void PlacePanelIntoFirmwareUpdateMode(Guid tenantId, string macAddress);
        void SetCrisisModeOnDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac, SecurityLevel crisisLevel);
        /// <summary>
        /// Minutes is nullable, so a caller may leave out a duration; how a null value is handled
        /// is left to the implementation.
        /// </summary>
        void OverrideDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac, DoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes);
        void OverrideUnmanagedDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac, UnmanagedDoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes);
        void OverrideRelays(Guid tenantId, Dictionary<string, List<int>> relaysByPanelMac, RelayOverrideType overrideType);
        void OverrideInputs(Guid tenantId, Dictionary<string, List<int>> inputsByPanelMac, InputOverrideType overrideType);
        void ResumeOverriddenDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac);
        void ResumeOverriddenUnmanagedDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac);
        void PulseDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac);
        void PulseUnmanagedDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac);
        /// <summary>
        /// The card number is unsigned, while the customer, reader, panel and site ids and the site
        /// code are signed ints.
        /// </summary>
        void SendMobileCredential(Guid tenantId, int customerId, string macAddress, int readerId, int panelId, int siteId, int siteCode, uint cardNumber);
        void GetAperioFirmwareVersion(Guid tenantId, string macAddress, int doorId);
        void ResetAperioDevice(Guid tenantId, string macAddress, int doorId);
        void OverrideFloors(Guid tenantId, Dictionary<string, List<int>> floorsByPanelMac, FloorTimeZoneMode floorTimeZoneMode, OverrideTypes overrideTypes, int? minutes);
        void ResumeOverriddenFloors(Guid tenantId, Dictionary<string, List<int>> floorsByPanelMac);
        void DisengageEmergencyAlarm(Guid tenantId, string macAddress);

        void SetSoftwareInputs(Guid tenantId, Dictionary<string, List<int>> inputsByPanelMac, bool state);
    }
}
