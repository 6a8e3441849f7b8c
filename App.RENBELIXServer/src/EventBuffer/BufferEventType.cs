/*
 * Kinds of buffered panel events; the emitter sends each member's name verbatim as the remote hub
 * method, so renaming one changes the call.
 */
namespace App.RENBELIXServer.EventBuffer
{
    public enum BufferEventType
    {
        PanelConnected,
        PanelDisconnected,
        SyncPanel,        
        ProcessEvent,
        TriggerAlarmPanel,
        TriggerAlarmPartition,
        TriggerAlarmZone,
        UpdatePanelStatus,
        UpdatePartitionStatus,
        UpdateZoneStatus,        
    }
}
