/*
 * Flat, logic-free records that describe devices for status reporting. The base type carries an
 * id, a category, names and type, plus the id and name of the device's partition and site. Each
 * subclass adds a ParentId and position fields for its device kind, and elevators nest their
 * floors as FloorStatusDevice items.
 */
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Db
{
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
        /// Nullable for doors, unlike the non-nullable IndexOnPanel of IO and alarm devices.
        /// </summary>
        public int? IndexOnPanel { get; set; }

        /// <summary>
        /// A number, not a set of camera objects.
        /// </summary>
        public int Cameras { get; set; }
    }
    public class ElevatorStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int Cameras { get; set; }
        public List<FloorStatusDevice> Floors { get; set; }
    }
    public class FloorStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        /// <summary>
        /// Relay, expander and floor numbers are plain ints with no range checks here.
        /// </summary>
        public int RelayIndex { get; set; }
        public int ExpanderIndex { get; set; }
        public int FloorNumber { get; set; }
    }
    public class IOStatusDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int IndexOnPanel { get; set; }
        public string Function { get; set; }
        /// <summary>
        /// Null when the IO point is tied to no door; AssociatedDoor carries the door's name
        /// alongside.
        /// </summary>
        public int? DoorIndex { get; set; }
        public string AssociatedDoor { get; set; }
    }
    public class AlarmDevice : StatusDevice
    {
        public int ParentId { get; set; }
        public int IndexOnPanel { get; set; }
    }
}
