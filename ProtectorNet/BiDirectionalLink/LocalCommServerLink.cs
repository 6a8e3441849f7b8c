/*
 * Passes commands from the web side to the comm side inside the same process. LocalWebServerLink
 * calls the internal Raise methods, and any code subscribed to the matching public event receives
 * the request object. Every Raise method invokes its event with a null-conditional call, so a
 * request with no subscriber is dropped without any error. Handlers run one after another on the
 * caller's thread, in the order they subscribed. The Raise methods are internal and the events are
 * public, so only this assembly can raise commands while any code can listen.
 */
namespace ProtectorNet.BiDirectionalLink;

public class LocalCommServerLink
{
    /// <summary>
    /// For a system administrator PartitionIds is null. For other administrators it holds the
    /// partitions where they have the panel-control permission (see RequestConnectedPanelStatus).
    /// </summary>
    public event EventHandler<TargetCustomerOrPartitionEventArgs> ConnectedPanelStatus;
    internal void RaiseDisengageEmergencyAlarm(TargetPanelByEventArgs args)
    {
        // The ?.Invoke form reads the delegate once. If the last handler unsubscribes between the
        // check and the call, no NullReferenceException is thrown.
        this.DisengageEmergencyAlarm?.Invoke(this, args);
    }
    internal void RaiseResetAllABP(TargetPanelByEventArgs args)
    {
        this.ResetAllABP?.Invoke(this, args);
    }
    internal void RaiseConnectedPanelStatus(TargetCustomerOrPartitionEventArgs args)
    {
        this.ConnectedPanelStatus?.Invoke(this, args);
    }
    public event EventHandler<TargetPanelByEventArgs> GetPanelTime;


    /// <summary>
    /// Carries the panel table version info that the web side supplied for the target panel.
    /// </summary>
    public event EventHandler<UpdatePanelEventArgs> UpdatePanel;

    public event EventHandler<TargetPanelByEventArgs> DisconnectPanel;

    public event EventHandler<TargetPanelByEventArgs> PanelFirmwareUpdateMode;

    public event EventHandler<DoorsCrisisLevelEventArgs> DoorCrisisMode;

    /// <summary>
    /// Each override event carries a map keyed by panel MAC, so one raise can reach several panels
    /// at once.
    /// </summary>
    public event EventHandler<OverrideDoorsEventArgs> OverrideDoors;
    public event EventHandler<OverrideUnmanagedDoorsEventArgs> OverrideUnmanagedDoors;
    public event EventHandler<OverrideFloorsEventArgs> OverrideFloors;
    public event EventHandler<OverrideRelaysEventArgs> OverrideRelays;
    public event EventHandler<OverrideInputsEventArgs> OverrideInputs;
    /// <summary>
    /// ResumeDoors, ResumeUnmanagedDoors, PulseDoors and PulseUnmanagedDoors all use
    /// DoorsSelectionEventArgs. A handler can tell managed from unmanaged doors, and resume from
    /// pulse, only by which event fired.
    /// </summary>
    public event EventHandler<DoorsSelectionEventArgs> ResumeDoors;
    public event EventHandler<DoorsSelectionEventArgs> ResumeUnmanagedDoors;
    public event EventHandler<FloorsSelectionEventArgs> ResumeFloors;
    public event EventHandler<DoorsSelectionEventArgs> PulseDoors;
    public event EventHandler<SendMobileCredentialArgs> SendMobileCredential;
    public event EventHandler<DoorsSelectionEventArgs> PulseUnmanagedDoors;
    /// <summary>
    /// These two events address one door on one panel, not a map of panels.
    /// </summary>
    public event EventHandler<DoorSelectionEventArgs> GetAperioFirmwareVersion;
    public event EventHandler<DoorSelectionEventArgs> ResetAperioDevice;
    public event EventHandler<TargetPanelByEventArgs> ResetAllABP;
    public event EventHandler<TargetPanelByEventArgs> DisengageEmergencyAlarm;
    public event EventHandler<SetSoftwareInputsEventArgs> SetSoftwareInputs;

    internal void RaiseGetPanelTime(TargetPanelByEventArgs args)
    {
        this.GetPanelTime?.Invoke(this, args);
    }
    internal void RaiseUpdatePanel(UpdatePanelEventArgs args)
    {
        this.UpdatePanel?.Invoke(this, args);
    }

    internal void RaiseDisconnectPanel(TargetPanelByEventArgs args)
    {
        this.DisconnectPanel?.Invoke(this, args);
    }
    internal void RaisePanelFirmwareUpdateMode(TargetPanelByEventArgs args)
    {
        this.PanelFirmwareUpdateMode?.Invoke(this, args);
    }
    internal void RaiseDoorCrisisMode(DoorsCrisisLevelEventArgs args)
    {
        this.DoorCrisisMode?.Invoke(this, args);
    }

    internal void RaiseOverrideDoors(OverrideDoorsEventArgs args)
    {
        this.OverrideDoors?.Invoke(this, args);
    }
    internal void RaiseOverrideUnmanagedDoors(OverrideUnmanagedDoorsEventArgs args)
    {
        this.OverrideUnmanagedDoors?.Invoke(this, args);
    }
    internal void RaiseOverrideFloors(OverrideFloorsEventArgs args)
    {
        this.OverrideFloors?.Invoke(this, args);
    }

    internal void RaiseOverrideInputs(OverrideInputsEventArgs args)
    {
        this.OverrideInputs?.Invoke(this, args);
    }

    internal void RaiseOverrideRelays(OverrideRelaysEventArgs args)
    {
        this.OverrideRelays?.Invoke(this, args);
    }

    internal void RaiseResumeDoors(DoorsSelectionEventArgs args)
    {
        this.ResumeDoors?.Invoke(this, args);
    }
    internal void RaiseResumeUnmanagedDoors(DoorsSelectionEventArgs args)
    {
        this.ResumeUnmanagedDoors?.Invoke(this, args);
    }
    internal void RaiseResumeFloors(FloorsSelectionEventArgs args)
    {
        this.ResumeFloors?.Invoke(this, args);
    }

    internal void RaisePulseDoors(DoorsSelectionEventArgs args)
    {
        this.PulseDoors?.Invoke(this, args);
    }

    /// <summary>
    /// Called from LocalWebServerLink.SendMobileCredential. The args carry the reader, panel, site,
    /// site code and card number for one panel.
    /// </summary>
    internal void RasieSendMobileCredential(SendMobileCredentialArgs args)
    {
        this.SendMobileCredential?.Invoke(this, args);
    }

    internal void RaisePulseUnmanagedDoors(DoorsSelectionEventArgs args)
    {
        this.PulseUnmanagedDoors?.Invoke(this, args);
    }

    internal void RaiseGetAperioFirmwareVersion(DoorSelectionEventArgs args)
    {
        this.GetAperioFirmwareVersion?.Invoke(this, args);
    }

    internal void RaiseResetAperioDevice(DoorSelectionEventArgs args)
    {
        this.ResetAperioDevice?.Invoke(this, args);
    }

    internal void RaiseSetSoftwareInputs(SetSoftwareInputsEventArgs args)
    {
        this.SetSoftwareInputs?.Invoke(this, args);
    }
   
}
