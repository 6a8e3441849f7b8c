/*
 * Describes one camera integration in a partition: its type, time zone, snapshot refresh settings
 * and the cameras, doors and elevators tied to it. Cameras is created in every constructor, so the
 * explicit ICameraIntegrator.AssociatedCameras view can copy it on each read, while Doors and
 * Elevators start null. The two named constructors differ only in whether the partition is given
 * as an entity or as its key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    public class CameraIntegrator : ICameraIntegrator, IBelongToAPartition, IActor, ISoftDeletable
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        [DataMember]
        [StringLength(255, MinimumLength = 2, 
            ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof (Validation))]
        [SupportsModelBinding()]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        public string Name { get; set; }

        /// <summary>
        /// Serialized to JSON as the enum member name rather than its number, and limited by
        /// EnumDataType to defined values.
        /// </summary>
        [DataMember]
        [EnumDataType(typeof(CameraIntegratorType))]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        [JsonConverter(typeof(StringEnumConverter))]
        public CameraIntegratorType IntegratorType { get; set; }

        /// <summary>
        /// Required text that the constructors leave null, so it must be set before the record
        /// validates.
        /// </summary>
        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        [SupportsModelBinding()]
        public string TimeZone { get; set; }

        /// <summary>
        /// Not a DataMember, so data contract serialization omits the delete time that Deleted is
        /// computed from.
        /// </summary>
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                if (this.DeletedOn.HasValue) return true;
                return false;
            }
        }

        [DataMember]
        [SupportsModelBinding()]
        public bool EnableSnapshotRefresh { get; set; }

        [DataMember]
        [SupportsModelBinding()]
        public int SnapshotRefreshInterval { get; set; }

        [DataMember]
        [SupportsModelBinding()]
        public bool SnapshotUseNotification { get; set; }


        /// <summary>
        /// Each read copies Cameras into a new list, so callers get a snapshot that does not follow
        /// later changes.
        /// </summary>
        IEnumerable<ICamera> ICameraIntegrator.AssociatedCameras => Cameras.ToList();

        public virtual ICollection<DoorBase> Doors { get; set; }

        public virtual ICollection<Elevator> Elevators { get; set; }

        public virtual ICollection<Camera> Cameras { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        public CameraIntegrator()
        {
            this.Cameras = new List<Camera>();
        }
        /// <summary>
        /// Sets only the navigation; PartitionId stays 0 on the object until EF Core fills it from
        /// the tracked partition.
        /// </summary>
        public CameraIntegrator(string name, CameraIntegratorType integratorType, Partition partition)
        {
            Cameras = new List<Camera>();
            Name = name;
            IntegratorType = integratorType;
            Partition = partition;
        }

        /// <summary>
        /// Sets only the key and leaves the Partition navigation null.
        /// </summary>
        public CameraIntegrator(string name, CameraIntegratorType integratorType, int partitionId)
        {
            Cameras = new List<Camera>();
            Name = name;
            IntegratorType = integratorType;
            PartitionId = partitionId;
        }
    }
}
