/*
 * Camera from a third-party source, adding its source address and ID, its server name, and the
 * state and result of its last synchronization.
 */
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.Cameras.Abstract;

public interface IThirdPartyCamera : ICamera
{
    string SourceAddr { get; set; }
    string ServerName { get; set; }
    string SourceId { get; set; }
    bool SyncFailed { get; set; }
    DateTime? LastSynced { get; set; }
    string? LastSyncId { get; set; }
    CameraStates CameraState { get; set; }
}
