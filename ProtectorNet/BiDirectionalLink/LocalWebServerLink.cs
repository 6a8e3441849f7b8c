/*
 * Implements the web side's IWebServerLink. Each call's arguments are wrapped in an event-args
 * object and the matching event is raised on the injected LocalCommServerLink. Commands reach the
 * comm side only if that instance is the same one its handlers subscribed to. Each method returns
 * when the synchronous handlers return and reports no outcome. The only call that does work of its
 * own is RequestConnectedPanelStatus, which first narrows the request to the partitions the admin
 * may control.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.BiDirectionalLink;

public class LocalWebServerLink : IWebServerLink
{
    private readonly IPanelDataManager _panelDataManager;

    public LocalWebServerLink(LocalCommServerLink commServerLink, IPanelDataManager panelDataManager)
    {
        this._commServerLink = commServerLink;
        _panelDataManager = panelDataManager;
    }

    public void DisengageEmergencyAlarm(System.Guid tenantId, string macAddress)
    {
        this._commServerLink.RaiseDisengageEmergencyAlarm(new TargetPanelByEventArgs(tenantId, macAddress));
    }

    /// <summary>
    /// This is the shared link on which every method here raises its event.
    /// </summary>
    private readonly LocalCommServerLink _commServerLink;

    /// <summary>
    /// Being async void, the method returns to its caller at the first await, so the status event
    /// can be raised after the caller has moved on. The caller gets no task to wait on.
    /// </summary>
    public async void RequestConnectedPanelStatus(Guid tenantId, IAdminSession session)
    {
        // Null means no partition filter. Passing a null array to the params constructor leaves
        // PartitionIds null, not empty. Examples: a system administrator gives null; an admin with
        // the permission on partitions 3 and 7 gives {3, 7}; an admin with the permission nowhere
        // gives an empty array.
        int[] partitionIds = null;
        if (!session.IsSysAdmin)
            partitionIds = (await session.GetPartitionsWithPermission(Permissions.Perform_Panel_Commands)).ToArray();

        this._commServerLink.RaiseConnectedPanelStatus(new TargetCustomerOrPartitionEventArgs(tenantId, partitionIds));
    }
    public void GetPanelTime(Guid tenantId, string macAddress)
    {
        this._commServerLink.RaiseGetPanelTime(new TargetPanelByEventArgs(tenantId, macAddress));
    }

    public void ResetAllAPB(Guid tenantId, string macAddress)
    {
        this._commServerLink.RaiseResetAllABP(new TargetPanelByEventArgs(tenantId, macAddress));
    }

    /// <summary>
    /// verInfo is forwarded as the args' Version.
    /// </summary>
    public void UpdatePanel(Guid tenantId, int customerId, string macAddress, ProtectorNet.ByteTable.PanelTableVersionInfo verInfo)
    {
        this._commServerLink.RaiseUpdatePanel(new UpdatePanelEventArgs(tenantId, macAddress, verInfo));
    }

    public void DisconnectPanel(Guid tenantId, string macAddress)
    {
        this._commServerLink.RaiseDisconnectPanel(new TargetPanelByEventArgs(tenantId, macAddress));
    }

    public void PlacePanelIntoFirmwareUpdateMode(Guid tenantId, string macAddress)
    {

        this._commServerLink.RaisePanelFirmwareUpdateMode(new TargetPanelByEventArgs(tenantId, macAddress));
    }

    /// <summary>
    /// The constructor takes the crisis level before the door map, the reverse of this method's
    /// parameter order.
    /// </summary>
    public void SetCrisisModeOnDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac, SecurityLevel crisisLevel)
    {
        this._commServerLink.RaiseDoorCrisisMode(new DoorsCrisisLevelEventArgs(tenantId, crisisLevel, doorsByPanelMac));
    }

    /// <summary>
    /// The constructor puts overrideType before mode, the reverse of this method's order. Minutes
    /// stays null when no duration is given.
    /// </summary>
    public void OverrideDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac, DoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes)
    {
        this._commServerLink.RaiseOverrideDoors(new OverrideDoorsEventArgs(tenantId, overrideType, mode, doorsByPanelMac, minutes));
    }
    /// <summary>
    /// Minutes defaults to null here, while OverrideDoors and OverrideFloors make callers pass it.
    /// </summary>
    public void OverrideUnmanagedDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac, UnmanagedDoorTimeZoneMode mode, OverrideTypes overrideType, int? minutes = null)
    {
        this._commServerLink.RaiseOverrideUnmanagedDoors(new OverrideUnmanagedDoorsEventArgs(tenantId, overrideType, mode, doorsByPanelMac, minutes));
    }

    public void OverrideRelays(Guid tenantId, Dictionary<string, List<int>> relaysByPanelMac, RelayOverrideType overrideType)
    {
        this._commServerLink.RaiseOverrideRelays(new OverrideRelaysEventArgs(tenantId, overrideType, relaysByPanelMac));
    }

    public void OverrideInputs(Guid tenantId, Dictionary<string, List<int>> inputsByPanelMac, InputOverrideType overrideType)
    {
        this._commServerLink.RaiseOverrideInputs(new OverrideInputsEventArgs(tenantId, overrideType, inputsByPanelMac));
    }

    public void ResumeOverriddenDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac)
    {
        this._commServerLink.RaiseResumeDoors(new DoorsSelectionEventArgs(tenantId, doorsByPanelMac));
    }
    public void ResumeOverriddenUnmanagedDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac)
    {
        this._commServerLink.RaiseResumeUnmanagedDoors(new DoorsSelectionEventArgs(tenantId, doorsByPanelMac));
    }

    public void PulseDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac)
    {
        this._commServerLink.RaisePulseDoors(new DoorsSelectionEventArgs(tenantId, doorsByPanelMac));
    }

    /// <summary>
    /// readerId arrives on the comm side as ReaderIndex.
    /// </summary>
    public void SendMobileCredential(Guid tenantId, int customerId, string macAddress, int readerId, int panelId, int siteId, int siteCode, uint cardNumber)
    {
        this._commServerLink.RasieSendMobileCredential(
            new SendMobileCredentialArgs(tenantId, macAddress, readerId, panelId, siteId, siteCode, cardNumber)
            );
    }


    public void PulseUnmanagedDoors(Guid tenantId, Dictionary<string, List<int>> doorsByPanelMac)
    {
        this._commServerLink.RaisePulseUnmanagedDoors(new DoorsSelectionEventArgs(tenantId, doorsByPanelMac));
    }

    /// <summary>
    /// doorId is carried as the args' DoorIndex.
    /// </summary>
    public void GetAperioFirmwareVersion(Guid tenantId, string macAddress, int doorId)
    {
        this._commServerLink.RaiseGetAperioFirmwareVersion(new DoorSelectionEventArgs(tenantId, macAddress, doorId));
    }

    public void ResetAperioDevice(Guid tenantId, string macAddress, int doorId)
    {
        this._commServerLink.RaiseResetAperioDevice(new DoorSelectionEventArgs(tenantId, macAddress, doorId));
    }

    /// <summary>
    /// Same argument reordering as OverrideDoors: overrideType comes before the floor time-zone
    /// mode in the constructor.
    /// </summary>
    public void OverrideFloors(Guid tenantId, Dictionary<string, List<int>> floorsByPanelMac, FloorTimeZoneMode mode, OverrideTypes overrideType, int? minutes)
    {
        this._commServerLink.RaiseOverrideFloors(new OverrideFloorsEventArgs(tenantId, overrideType, mode, floorsByPanelMac, minutes));
    }

    public void ResumeOverriddenFloors(Guid tenantId, Dictionary<string, List<int>> floorRelayIndexByPanelMac)
    {
        this._commServerLink.RaiseResumeFloors(new FloorsSelectionEventArgs(tenantId, floorRelayIndexByPanelMac));
    }

    /// <summary>
    /// One state value applies to every listed input on every panel in the map.
    /// </summary>
    public void SetSoftwareInputs(Guid tenantId, Dictionary<string, List<int>> inputsByPanelMac, bool state)
    {
        this._commServerLink.RaiseSetSoftwareInputs(new SetSoftwareInputsEventArgs(tenantId, state, inputsByPanelMac));
    }
}
