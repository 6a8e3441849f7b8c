/*
 * Alarm zone entity owned by one alarm panel through AlarmPanelId, with an index, bypass and chime
 * switches, soft deletion by timestamp and a sync time; its partitions are reached through
 * PartitionZone join rows.
 */
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CommonValidators;

namespace ProtectorNet.Db.Alarm
{
    public class AlarmZone : IActor, ISoftDeletable, IAlarmZone
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Name is required, at most 60 characters with no minimum, and rejects the same symbol
        /// list as alarm server names.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public int SystemIndex { get; set; }

        [DataMember]
        public bool BypassEnable { get; set; }

        [DataMember]
        public bool ChimeFunctionEnable { get; set; }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// ForeignKey ties this id to the AlarmPanel navigation below, so Entity Framework uses it
        /// as that relationship's key column.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("AlarmPanel")]
        public int AlarmPanelId { get; set; }
        /// <summary>
        /// Data contract and System.Text.Json output leave this navigation out and carry
        /// AlarmPanelId instead.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel AlarmPanel { get; set; }

        public virtual ICollection<PartitionZone> PartitionZones { get; set; }

        /// <summary>
        /// New instances start at the current UTC time; when Entity Framework loads a row, the
        /// stored value replaces it.
        /// </summary>
        [DataMember]
        public DateTime LastSynced { get; set; } = DateTime.UtcNow;
    }
}
