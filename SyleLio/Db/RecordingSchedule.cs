/*
 * Describes a named weekly recording schedule that belongs to one partition and owns a set of
 * RecordingTimeSpan slots. It is soft deleted by setting DeletedOn, and CameraProfile rows point
 * at it through ScheduleId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class RecordingSchedule : ISoftDeletable, IActor, IBelongToAPartition
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Required, 2 to 60 characters, and none of the listed characters, including the comma.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation), MinimumLength = 2)]
        public string Name { get; set; }

        /// <summary>
        /// Optional and up to 255 characters; it bans the same characters as Name except the comma.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Description { get; set; }

        /// <summary>
        /// Derived from DeletedOn and excluded from serialization, so clients see only DeletedOn.
        /// </summary>
        [IgnoreDataMember]
        public bool Deleted => DeletedOn != null;

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        [ForeignKey("Partition")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]

        public int PartitionId { get; set; }

        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Not virtual, so lazy-loading proxies cannot fill it; the slots must be loaded with the
        /// schedule when needed.
        /// </summary>
        [DataMember]
        public ICollection<RecordingTimeSpan> TimeSpans { get; set; }
    }
}
