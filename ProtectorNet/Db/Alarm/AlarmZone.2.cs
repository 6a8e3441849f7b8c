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
    /// A security zone.
    /// </summary>
    public class AlarmZone : IActor, ISoftDeletable, IAlarmZone
    {
        /// <summary>
        /// Like AlarmPartition, this class lacks a DataContract attribute.
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The name of the zone.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [ModelBinder]
        public string? Name { get; set; }

        /// <summary>
        /// The system-specific number of the zone. Unlike the partition's SystemIndex it has no
        /// Required attribute, but as a non-nullable int it is 0 when unset.
        /// </summary>
        [DataMember]
        public int SystemIndex { get; set; }

        /// <summary>
        /// A bool that defaults to false, so bypassing is off unless it is set explicitly.
        /// </summary>
        [DataMember]
        public bool BypassEnable { get; set; }

        /// <summary>
        /// A bool that defaults to false, so the chime function is off unless it is set explicitly.
        /// </summary>
        [DataMember]
        public bool ChimeFunctionEnable { get; set; }

        /// <summary>
        /// The date the zone was deleted on.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Is this zone deleted?
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// [FOREIGN KEY] AlarmPanel in this->AlarmPanel
        /// The panel this zone is managing.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("AlarmPanel")]
        public int AlarmPanelId { get; set; }

        /// <summary>
        /// Starts at the UTC time of construction, matching AlarmPartition.
        /// </summary>
        [DataMember]
        public DateTime LastSynced { get; set; } = DateTime.UtcNow;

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
        /// Join rows listing the partitions this zone belongs to.
        /// </summary>
        public virtual ICollection<PartitionZone>? PartitionZones { get; set; }
    }
}
