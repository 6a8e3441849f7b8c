/*
 * Turns web-side requests into link events. Each public method wraps its arguments in the matching
 * event-args object and passes it to the LocalCommServerLink given at construction, whose
 * subscribers act on the panels. Most methods take the customer id from the admin session, but
 * UpdatePanel and SendMobileCredential take it as a plain argument. The methods return nothing;
 * they return once the handlers have run.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTable;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.BiDirectionalLink
{
    public class LocalWebServerLink : IWebServerLink
    {
        private readonly IPanelDataManager _panelDataManager;
        /// <summary>
        /// The hub on which every request in this class is raised.
        /// </summary>
        private readonly LocalCommServerLink _commServerLink;

        public LocalWebServerLink(LocalCommServerLink commServerLink, IPanelDataManager panelDataManager)
        {
            _commServerLink = commServerLink;
            _panelDataManager = panelDataManager;
        }

        public void DisengageEmergencyAlarm(Guid tenantId, IAdminSession session, string macAddress)
        {
            // The session is dereferenced for CustomerId, so a null session throws before any
            // event is raised.
            _commServerLink.RaiseDisengageEmergencyAlarm(new TargetPanelByEventArgs(tenantId, session.CustomerId, macAddress));
        }

        /// <summary>
        /// Being async void, this method returns to its caller at the first await for
        /// non-administrators, and the event is raised later, once the permission lookup completes.
        /// For system administrators, no await occurs and the event is raised before the method
        /// returns.
        /// </summary>
        public async void RequestConnectedPanelStatus(Guid tenantId, IAdminSession session)
        {
            // Stays null for system administrators. Because a null array passed to a params
            // parameter is not wrapped, handlers see PartitionIds as null.
            int[] partitionIds = null;
            if (!session.IsSysAdmin)
                partitionIds = (await session.GetPartitionsWithPermission(Permissions.View_Panels)).ToArray();

            _commServerLink.RaiseConnectedPanelStatus(new TargetCustomerOrPartitionEventArgs(tenantId, session.CustomerId, partitionIds));
        }

        public void GetPanelTime(Guid tenantId, IAdminSession session, string macAddress)
        {
            _commServerLink.RaiseGetPanelTime(new TargetPanelByEventArgs(tenantId, session.CustomerId, macAddress));
        }

        public void ResetAllAPB(Guid tenantId, IAdminSession session, string macAddress)
        {
            // The public name spells APB while the hub's raise method and event spell ABP; this
            // call raises ResetAllABP.
            _commServerLink.RaiseResetAllABP(new TargetPanelByEventArgs(tenantId, session.CustomerId, macAddress));
        }

        /// <summary>
        /// Takes the customer id directly instead of from a session, and passes the panel table
        /// version info through unchanged.
        /// </summary>
        public void UpdatePanel(Guid tenantId, int customerId, string macAddress, PanelTableVersionInfo verInfo)
        {
            _commServerLink.RaiseUpdatePanel(new UpdatePanelEventArgs(tenantId, customerId, macAddress, verInfo));
        }

        public void DisconnectPanel(Guid tenantId, IAdminSession session, string macAddress)
        {
            _commServerLink.RaiseDisconnectPanel(new TargetPanelByEventArgs(tenantId, session.CustomerId, macAddress));
        }

        public void PlacePanelIntoFirmwareUpdateMode(Guid tenantId, IAdminSession session, string macAddress)
        {
            _commServerLink.RaisePanelFirmwareUpdateMode(new TargetPanelByEventArgs(tenantId, session.CustomerId, macAddress));
        }

        public void SetCrisisModeOnDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, SecurityLevel crisisLevel)
        {
            // The door map is passed by reference, so handlers see the same dictionary the caller
            // holds.
            _commServerLink.RaiseDoorCrisisMode(new DoorsCrisisLevelEventArgs(tenantId, session.CustomerId, crisisLevel, doorsByPanelMac));
        }

        public void OverrideDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, DoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes)
        {
            // The event-args constructor takes overrideType before mode, the reverse of this
            // method's parameter order. A null minutes value is passed through as given.
            _commServerLink.RaiseOverrideDoors(new OverrideDoorsEventArgs(tenantId, session.CustomerId, overrideType, mode, doorsByPanelMac, minutes));
        }

        /// <summary>
        /// Here minutes defaults to null, whereas OverrideDoors and OverrideFloors require it to be
        /// supplied.
        /// </summary>
        public void OverrideUnmanagedDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac, UnmanagedDoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes = null)
        {
            _commServerLink.RaiseOverrideUnmanagedDoors(new OverrideUnmanagedDoorsEventArgs(tenantId, session.CustomerId, overrideType, mode, doorsByPanelMac, minutes));
        }

        public void OverrideRelays(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> relaysByPanelMac, RelayOverrideType overrideType)
        {
            // One override type is applied to every relay listed for every panel in the map.
            _commServerLink.RaiseOverrideRelays(new OverrideRelaysEventArgs(tenantId, session.CustomerId, overrideType, relaysByPanelMac));
        }

        public void OverrideInputs(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> inputsByPanelMac, InputOverrideType overrideType)
        {
            _commServerLink.RaiseOverrideInputs(new OverrideInputsEventArgs(tenantId, session.CustomerId, overrideType, inputsByPanelMac));
        }

        public void ResumeOverriddenDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac)
        {
            // Resume carries only the selection, with no mode or type. The same payload type
            // serves resume and pulse, so the event raised decides the action.
            _commServerLink.RaiseResumeDoors(new DoorsSelectionEventArgs(tenantId, session.CustomerId, doorsByPanelMac));
        }
        public void ResumeOverriddenUnmanagedDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac)
        {
            // Same payload as ResumeOverriddenDoors, but it is raised on ResumeUnmanagedDoors.
            _commServerLink.RaiseResumeUnmanagedDoors(new DoorsSelectionEventArgs(tenantId, session.CustomerId, doorsByPanelMac));
        }

        public void PulseDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac)
        {
            _commServerLink.RaisePulseDoors(new DoorsSelectionEventArgs(tenantId, session.CustomerId, doorsByPanelMac));
        }

        /// <summary>
        /// No session is involved: the caller supplies customerId, and readerId is stored in the
        /// payload as ReaderIndex.
        /// </summary>
        public void SendMobileCredential(Guid tenantId,
                                         int customerId,
                                         string macAddress,
                                         int readerId,
                                         int panelId,
                                         int siteId,
                                         int siteCode,
                                         uint cardNumber)
        {
            _commServerLink
                .RasieSendMobileCredential(new SendMobileCredentialArgs(tenantId,
                                                                   customerId,
                                                                   macAddress,
                                                                   readerId,
                                                                   panelId,
                                                                   siteId,
                                                                   siteCode,
                                                                   cardNumber));
        }


        public void PulseUnmanagedDoors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> doorsByPanelMac)
        {
            // Same selection payload as PulseDoors, raised on PulseUnmanagedDoors.
            _commServerLink.RaisePulseUnmanagedDoors(new DoorsSelectionEventArgs(tenantId, session.CustomerId, doorsByPanelMac));
        }

        public void GetAperioFirmwareVersion(Guid tenantId, IAdminSession session, string macAddress, int doorId)
        {
            // The door id is stored as DoorIndex in the single-door payload.
            _commServerLink.RaiseGetAperioFirmwareVersion(new DoorSelectionEventArgs(tenantId, session.CustomerId, macAddress, doorId));
        }
        public void ResetAperioDevice(Guid tenantId, IAdminSession session, string macAddress, int doorId)
        {
            _commServerLink.RaiseResetAperioDevice(new DoorSelectionEventArgs(tenantId, session.CustomerId, macAddress, doorId));
        }

        public void OverrideFloors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> floorsByPanelMac, FloorTimeZoneMode mode, OverrideTypes overrideType, int? minutes)
        {
            // As with doors, overrideType is passed before mode, and minutes may be null.
            _commServerLink.RaiseOverrideFloors(new OverrideFloorsEventArgs(tenantId, session.CustomerId, overrideType, mode, floorsByPanelMac, minutes));
        }

        public void ResumeOverriddenFloors(Guid tenantId, IAdminSession session, Dictionary<string, List<int>> floorRelayIndexByPanelMac)
        {
            // Floors are named by relay index per panel MAC address, in a FloorsSelectionEventArgs
            // rather than the door selection type.
            _commServerLink.RaiseResumeFloors(new FloorsSelectionEventArgs(tenantId, session.CustomerId, floorRelayIndexByPanelMac));
        }
    }
}
