/*
 * Outcome of a command sent to a recording server, as carried by RecordingServerResult,
 * SnapshotResponse and TestPeerConnectionResponse. Callers test for success under both names.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum CommandResult
    {
        Success,
        Successful = Success,
        Failed
    }
}
