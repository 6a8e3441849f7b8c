/*
 * Stores one alarm panel access code, linked to its panel and, through join rows, to partitions.
 * The code value is kept as text of at most six characters, alongside a separate length and a
 * system index. The sync timestamp and the attributes start at the creation time and zero.
 * Deletion is soft and is read from DeletedOn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CommonValidators;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db.Alarm
{
    public class AlarmAccessCode : IActor, ISoftDeletable, IAlarmAccessCode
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

        /// <summary>
        /// Value is required and capped at six characters; AccessCodeLength is stored separately,
        /// and nothing here checks that the two agree.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [MaxLength(6)]
        public string Value { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int AccessCodeLength { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int SystemIndex { get; set; }

        /// <summary>
        /// Defaults to the UTC time the object is created; loading from the database overwrites it.
        /// </summary>
        [DataMember]
        public DateTime LastSynced { get; set; } = DateTime.UtcNow;

        [DataMember]
        public AccessCodeAttributes Attributes { get; set; } = 0;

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
        /// Kept out of both serializers because AlarmPanel lists its access codes, and following
        /// both links would loop.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel AlarmPanel { get; set; }
        /// <summary>
        /// Join rows linking this code to partitions.
        /// </summary>
        public virtual ICollection<PartitionAccessCode> PartitionAccessCodes { get; set; }
    }
}
