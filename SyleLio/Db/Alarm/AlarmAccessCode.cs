/*
 * Describes one access code stored for an alarm panel: a named code value with its length, system
 * index and attribute flags. It is tied to its panel through AlarmPanelId and to partitions
 * through the PartitionAccessCodes links. Soft deletion is recorded by setting DeletedOn, and
 * Deleted is computed from it rather than stored.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using CommonValidators;
using ProtectorNet.Alarm.Abstract.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Runtime.Serialization;
using ProtectorNet.Lang;

namespace ProtectorNet.Db.Alarm
{
    public class AlarmAccessCode:IActor,ISoftDeletable,IAlarmAccessCode
    {
        [Key]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [SupportsModelBinding]
        public string Name { get; set; }
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [MaxLength(6)]
        public string Value { get; set; }
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int AccessCodeLength { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int SystemIndex { get; set; }
        [DataMember]
        public AccessCodeAttributes Attributes { get; set; }
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [ForeignKey("AlarmPanel")]
        public int AlarmPanelId { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel AlarmPanel { get; set; }
        /// <summary>
        /// Left null on a new instance, since nothing here initializes it.
        /// </summary>
        public virtual ICollection<PartitionAccessCode> PartitionAccessCodes { get; set; }
        [DataMember]
        public DateTime LastSynced { get; set; } = DateTime.UtcNow;
    }
}
