/*
 * Declares the settable record for a stored camera: identity, name and type, four address and four
 * info strings, sync bookkeeping (failure flag, last time and id), a CameraStates value and an
 * enable flag.
 */
using System;

namespace ProtectorNet.Cameras.Abstract
{
    public interface ICamera
    {
        int Id { get; set; }
        string Name { get; set; }
        string CameraType { get; set; }
        string CameraAddress1 { get; set; }
        string CameraAddress2 { get; set; }
        string CameraAddress3 { get; set; }
        string CameraAddress4 { get; set; }
        string CameraInfo1 { get; set; }
        string CameraInfo2 { get; set; }
        string CameraInfo3 { get; set; }
        string CameraInfo4 { get; set; }
        bool SyncFailed { get; set; }
        DateTime? LastSynced { get; set; }
        string LastSyncId { get; set; }
        CameraStates CameraState { get; set; }
        bool Enable { get; set; }
    }
}
