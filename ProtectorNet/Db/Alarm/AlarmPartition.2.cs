using ProtectorNet.APIKeyHelpers;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using ModelBinderAttribute = ProtectorNet.ModelBinder.SupportsModelBindingAttribute;

namespace ProtectorNet.Db.Alarm
{
    /// <summary>
    /// A security partition.
    /// </summary>
    public class AlarmPartition : IActor, ISoftDeletable, IAlarmPartition
    {
        /// <summary>
        /// Unlike AlarmPanel, this class has no DataContract attribute, so the DataMember
        /// attributes on its properties may be ignored by the data contract serializer.
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The name of the partition.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [ModelBinder]
        public string? Name { get; set; }

        /// <summary>
        /// The system-specific number for this partition.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int SystemIndex { get; set; }

        /// <summary>
        /// The date the partition was deleted on.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Is this partition deleted?
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// [FOREIGN KEY] AlarmPanel in this->AlarmPanel
        /// The panel this partition is managing.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("AlarmPanel")]
        public int AlarmPanelId { get; set; }

        /// <summary>
        /// Starts at the UTC time of construction, so a partition that has never been synced still
        /// shows the moment it was created rather than a minimum date.
        /// </summary>
        [DataMember]
        public DateTime LastSynced { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// New partitions are enabled unless the value is explicitly set to false.
        /// </summary>
        [DataMember]
        public bool Enable { get; set; } = true;

        //
        // ACTORS
        //

        /// <summary>
        /// [FOREIGN KEY] AlarmPanel in this->AlarmPanelId
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel? AlarmPanel { get; set; }
        /// <summary>
        /// Join rows linking this partition to zones on the same panel. A zone can appear in
        /// several partitions.
        /// </summary>
        public virtual ICollection<PartitionZone>? PartitionZones { get; set; }
        /// <summary>
        /// Join rows linking this partition to access codes.
        /// </summary>
        public virtual ICollection<PartitionAccessCode>? PartitionAccessCodes { get; set; }
        /// <summary>
        /// Doors tied to this partition. The type is the DoorBase hierarchy, not a join entity.
        /// </summary>
        public virtual ICollection<DoorBase>? Doors { get; set; }
    }
}
