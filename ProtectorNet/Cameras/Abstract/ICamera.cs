/*
 * Common camera record: identity and firmware strings, creation and update times, a flag set of
 * movement and preset abilities, and an enable switch.
 */
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.Cameras.Abstract;

public interface ICamera
{
    int Id { get; set; }
    string Name { get; set; }
    string Manufacturer { get; set; }
    string Model { get; set; }
    string SerialNumber { get; set; }
    string FirmwareVersion { get; set; }
    DateTime CreatedOn { get; set; }
    DateTime? LastUpdated { get; set; }
    CameraAbilities Abilities { get; set; }
    bool Enable { get; set; }
}
