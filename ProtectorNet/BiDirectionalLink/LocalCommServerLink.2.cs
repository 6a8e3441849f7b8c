/*
 * Event hub between the web-facing side and the panel-communication side, with one public event
 * per panel command and one internal raise method per event. Each raise method invokes its event
 * with this object as sender. Within the assembly, LocalWebServerLink builds a payload for each
 * request and calls the matching raise method, and the subscribers do the panel work. The class
 * holds no state besides the subscriber lists, so a request raised with no subscribers is dropped
 * without error.
 */
using System;

namespace ProtectorNet.BiDirectionalLink
{
    public class LocalCommServerLink
    {
        /// <summary>
        /// For requests from a system administrator, PartitionIds arrives as null; other sessions
        /// send the partitions they may view panels in.
        /// </summary>
        public event EventHandler<TargetCustomerOrPartitionEventArgs> ConnectedPanelStatus;
        public event EventHandler<TargetPanelByEventArgs> GetPanelTime;
        public event EventHandler<UpdatePanelEventArgs> UpdatePanel;
        public event EventHandler<TargetPanelByEventArgs> DisconnectPanel;
        public event EventHandler<TargetPanelByEventArgs> PanelFirmwareUpdateMode;
        /// <summary>
        /// Carries the crisis level together with the door map, unlike the plain selection events
        /// below.
        /// </summary>
        public event EventHandler<DoorsCrisisLevelEventArgs> DoorCrisisMode;
        public event EventHandler<OverrideDoorsEventArgs> OverrideDoors;
        public event EventHandler<OverrideUnmanagedDoorsEventArgs> OverrideUnmanagedDoors;
        public event EventHandler<OverrideFloorsEventArgs> OverrideFloors;
        public event EventHandler<OverrideRelaysEventArgs> OverrideRelays;
        public event EventHandler<OverrideInputsEventArgs> OverrideInputs;
        public event EventHandler<DoorsSelectionEventArgs> ResumeDoors;
        public event EventHandler<DoorsSelectionEventArgs> ResumeUnmanagedDoors;
        public event EventHandler<FloorsSelectionEventArgs> ResumeFloors;
        public event EventHandler<DoorsSelectionEventArgs> PulseDoors;
        /// <summary>
        /// The only event whose payload is built from a plain customer id rather than an admin
        /// session.
        /// </summary>
        public event EventHandler<SendMobileCredentialArgs> SendMobileCredential;
        public event EventHandler<DoorsSelectionEventArgs> PulseUnmanagedDoors;
        /// <summary>
        /// The two Aperio events target one door on one panel rather than a map of panels.
        /// </summary>
        public event EventHandler<DoorSelectionEventArgs> GetAperioFirmwareVersion;
        public event EventHandler<DoorSelectionEventArgs> ResetAperioDevice;
        public event EventHandler<TargetPanelByEventArgs> ResetAllABP;
        public event EventHandler<TargetPanelByEventArgs> DisengageEmergencyAlarm;

        /// <summary>
        /// Each raise method uses a null-conditional invoke, so nothing happens without
        /// subscribers. With several subscribers, handlers run one after another on the caller's
        /// thread in subscription order, and an exception from one stops the rest and reaches the
        /// caller.
        /// </summary>
        internal void RaiseDisengageEmergencyAlarm(TargetPanelByEventArgs args) { DisengageEmergencyAlarm?.Invoke(this, args); }
        internal void RaiseResetAllABP(TargetPanelByEventArgs args) { ResetAllABP?.Invoke(this, args); }

        /// <summary>
        /// Receives partition ids that are null for system administrators, as built in
        /// RequestConnectedPanelStatus.
        /// </summary>
        internal void RaiseConnectedPanelStatus(TargetCustomerOrPartitionEventArgs args) { ConnectedPanelStatus?.Invoke(this, args); }
        internal void RaiseGetPanelTime(TargetPanelByEventArgs args) { GetPanelTime?.Invoke(this, args); }
        internal void RaiseUpdatePanel(UpdatePanelEventArgs args) { UpdatePanel?.Invoke(this, args); }
        internal void RaiseDisconnectPanel(TargetPanelByEventArgs args) { DisconnectPanel?.Invoke(this, args); }
        internal void RaisePanelFirmwareUpdateMode(TargetPanelByEventArgs args) { PanelFirmwareUpdateMode?.Invoke(this, args); }
        internal void RaiseDoorCrisisMode(DoorsCrisisLevelEventArgs args) { DoorCrisisMode?.Invoke(this, args); }
        internal void RaiseOverrideDoors(OverrideDoorsEventArgs args) { OverrideDoors?.Invoke(this, args); }
        internal void RaiseOverrideUnmanagedDoors(OverrideUnmanagedDoorsEventArgs args) { OverrideUnmanagedDoors?.Invoke(this, args); }
        internal void RaiseOverrideFloors(OverrideFloorsEventArgs args) { OverrideFloors?.Invoke(this, args); }
        internal void RaiseOverrideInputs(OverrideInputsEventArgs args) { OverrideInputs?.Invoke(this, args); }
        internal void RaiseOverrideRelays(OverrideRelaysEventArgs args) { OverrideRelays?.Invoke(this, args); }
        internal void RaiseResumeDoors(DoorsSelectionEventArgs args) { ResumeDoors?.Invoke(this, args); }
        internal void RaiseResumeUnmanagedDoors(DoorsSelectionEventArgs args) { ResumeUnmanagedDoors?.Invoke(this, args); }
        internal void RaiseResumeFloors(FloorsSelectionEventArgs args) { ResumeFloors?.Invoke(this, args); }
        internal void RaisePulseDoors(DoorsSelectionEventArgs args) { PulseDoors?.Invoke(this, args); }
        /// <summary>
        /// Callers must use this exact spelling; it raises SendMobileCredential.
        /// </summary>
        internal void RasieSendMobileCredential(SendMobileCredentialArgs args) { SendMobileCredential?.Invoke(this, args); }
        internal void RaisePulseUnmanagedDoors(DoorsSelectionEventArgs args) { PulseUnmanagedDoors?.Invoke(this, args); }
        internal void RaiseGetAperioFirmwareVersion(DoorSelectionEventArgs args) { GetAperioFirmwareVersion?.Invoke(this, args); }
        internal void RaiseResetAperioDevice(DoorSelectionEventArgs args) { ResetAperioDevice?.Invoke(this, args); }
    }
}
