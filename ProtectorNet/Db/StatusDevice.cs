/*
 * Plain property bags that feed live status views. StatusDevice holds what every entry shares,
 * including both the ids and the names of its partition and site. Each subclass adds a ParentId
 * plus the fields for its kind of device. Elevators nest their floors as a list of
 * FloorStatusDevice, so a display can render an elevator and its floors from one object.
 */
using System.Collections.Generic;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Db
{
    /// <summary>
    /// StatusDevice is the base class from which all other status classes are derived.
    /// </summary>
    public class StatusDevice
    {
        public int Id { get; set; }
        public StatusEntityCategory Category { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public string Identifier { get; set; }
    }

    public class DoorStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public string PanelType { get; set; }
        /// <summary>
        /// IndexOnPanel is nullable here, unlike on IOStatusDevice and AlarmDevice, so a door entry
        /// may have no panel position.
        /// </summary>
        public int? IndexOnPanel { get; set; }
        public string SecondIdentifier { get; set; }
        public int Cameras { get; set; }
        public string AssaLockTypes { get; set; }
    }

    public class ElevatorStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int Cameras { get; set; }

        /// <summary>
        /// Has no initializer and stays null until filled; each floor also carries its own
        /// ParentId.
        /// </summary>
        public List<FloorStatusDevice> Floors { get; set; }
    }

    public class FloorStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int RelayIndex { get; set; }
        public int ExpanderIndex { get; set; }
        public int FloorNumber { get; set; }
    }

    public class IOStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int IndexOnPanel { get; set; }
        public string Function { get; set; }
        public int? DoorIndex { get; set; }
        public string AssociatedDoor { get; set; }
        public bool SoftwareInput { get; set; }
    }

    public class AlarmDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int IndexOnPanel { get; set; }
    }

    /// <summary>
    /// Adds nothing to StatusDevice; only its type sets it apart.
    /// </summary>
    public class CameraIntegratorDevice : StatusDevice
    {
    }

    public class CameraDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public bool Enable { get; set; }
        public bool SupportPTZ { get; set; }
        public string IpAddress { get; set; }
        public int? PrimaryProfileId { get; set; }
        public int? SecondaryProfileId { get; set; }
        public ProtectorNet.Cameras.Abstract.Enums.CameraAbilities Abilities { get; set; }
        /// <summary>
        /// Like Floors, this list has no initializer and starts null.
        /// </summary>
        public List<CameraPreset> PTZPresets { get; set; }
    }

    public class IntercomDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public string Model { get; set; }
        public int Extension { get; set; }
    }
}
