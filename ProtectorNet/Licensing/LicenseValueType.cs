/*
 * Lists the counted license limits that add-on keys and limit queries refer to.
 */
namespace ProtectorNet.Licensing;

public enum LicenseValueType
{
    Panels,
    Cameras,
    Doors,
    Partitions,
    Elevators,
    Inputs,
    Outputs,
    Maps,
    Users,
    Locksets
}
