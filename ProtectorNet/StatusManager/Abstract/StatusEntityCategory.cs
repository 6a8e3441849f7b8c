/*
 * Kinds of tracked entity; with a tenant and an id a category identifies an entity, and it names
 * the parent and child in child lookups.
 */
using ProtectorNet.Lang;

namespace ProtectorNet.StatusManager.Abstract;

public enum StatusEntityCategory
{
    Partition,
    Site,
    Panel,
    Door,
    Reader,
    Input,
    Output,
    Elevator,
    Floor,
    CameraIntegrator,
    Camera,
    AlarmPanel,
    AlarmPartition,
    AlarmZone,
    CameraProfile,
    RecordingStorage,
    AlarmServer,
    BiometricIntegrator,
    BiometricReader,
    Intercom,
    User
}
