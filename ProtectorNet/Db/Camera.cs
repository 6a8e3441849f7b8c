/*
 * Stores one camera of a partition, attached to a camera integrator, with its identity, firmware
 * details, abilities and soft-delete time. Only members marked DataMember take part in data
 * contract serialization, so the partition, integrator and association navigations are left out
 * while the PTZ presets are included.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("Cameras")]
    public class Camera : ICamera, IBelongToAPartition, IActor, ISoftDeletable
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Required, 1 to 255 characters, and may not contain angle brackets.
        /// </summary>
        [DataMember]
        [StringLength(255, MinimumLength = 1, 
            ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof (Validation))]
        [CommonValidators.MayNotContainValidator(new[] { '<', '>' })]
        [SupportsModelBinding()]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255, 
            ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [SupportsModelBinding()]
        public string Description { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public bool Enable { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime? LastUpdated { get; set; }

        [DataMember]
        public CameraAbilities Abilities { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Computed from DeletedOn and not stored; a null DeletedOn means the camera is active.
        /// </summary>
        [NotMapped]
        public bool Deleted{
            get
            {
                if (this.DeletedOn.HasValue) return true;
                return false;
            }
        }

        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Required key of the integrator this camera belongs to, matching the Cameras collection
        /// on CameraIntegrator.
        /// </summary>
        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        [ForeignKey("CameraIntegrator")]
        public int CameraIntegratorId { get; set; }

        [IgnoreDataMember]
        public virtual CameraIntegrator CameraIntegrator { get; set; }

        /// <summary>
        /// Door, monitored-door and elevator links for this camera; no constructor creates this
        /// collection, so it may be null unless loaded or assigned.
        /// </summary>
        public virtual ICollection<CameraAssociation> Associations { get; set; }

        /// <summary>
        /// Saved PTZ positions, each pointing back to this camera through CameraPreset.CameraId.
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraPreset> PTZPresets { get; set; }

    }
}
