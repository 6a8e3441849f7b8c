/*
 * Stores one partition of an alarm panel, carrying a system index and tied to zones, access codes
 * and doors. A new partition starts enabled, with a sync time of its creation. Deletion is soft
 * through DeletedOn, and the link back to the panel is hidden from the serializers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CommonValidators;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db.Alarm
{
    public class AlarmPartition : IActor, ISoftDeletable, IAlarmPartition
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        public string Name { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int SystemIndex { get; set; }

        /// <summary>
        /// Set to the UTC creation time unless a database value replaces it on load.
        /// </summary>
        [DataMember]
        public DateTime LastSynced { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// New partitions are enabled unless Enable is cleared explicitly.
        /// </summary>
        [DataMember]
        public bool Enable { get; set; } = true;

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn != null; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("AlarmPanel")]
        public int AlarmPanelId { get; set; }

        /// <summary>
        /// Hidden from JSON and the data contract because AlarmPanel lists its partitions, and
        /// serializing in both directions would recurse.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel AlarmPanel { get; set; }
        /// <summary>
        /// PartitionZones and PartitionAccessCodes are join rows, while Doors links the partition
        /// directly to door records.
        /// </summary>
        public virtual ICollection<PartitionZone> PartitionZones { get; set; }
        public virtual ICollection<PartitionAccessCode> PartitionAccessCodes { get; set; }
        public virtual ICollection<DoorBase> Doors { get; set; }
    }
}
