/*
 * Links a camera to a door, a monitored door or an elevator, marks whether it is the primary
 * camera for that target and carries a preset name as text.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class CameraAssociation
    {
        [DataMember]
        [Key]
        public int Id { get; set; }
        [DataMember]
        [Bindable(false)]
        public bool IsPrimary { get; set; }
        [Bindable(false)]
        [DataMember]
        public Camera Camera { get; set; }
        /// <summary>
        /// Required, since this key is not nullable, unlike the target keys.
        /// </summary>
        [ForeignKey("Camera")]
        [DataMember]
        [Bindable(false)]
        public int CameraId { get; set; }

        [Bindable(false)]
        [DataMember]
        public DoorBase Door { get; set; }
        /// <summary>
        /// The three target keys are nullable, and nothing in this class checks how many of them
        /// are set.
        /// </summary>
        [ForeignKey("Door")]
        [DataMember]
        [Bindable(false)]
        public int? DoorId { get; set; }

        [Bindable(false)]
        [DataMember]
        public MonitoredDoor MonitoredDoor { get; set; }
        [ForeignKey("MonitoredDoor")]
        [DataMember]
        [Bindable(false)]
        public int? MonitoredDoorId { get; set; }

        [Bindable(false)]
        [DataMember]
        public Elevator Elevator { get; set; }
        [ForeignKey("Elevator")]
        [DataMember]
        [Bindable(false)]
        public int? ElevatorId { get; set; }

        [DataMember]
        public String CameraPreset { get; set; }
    }
}
