/*
 * Describes a stored photo badge image that belongs to one partition and is soft-deleted by
 * setting DeletedOn instead of removing the row. Under DataContract only members marked DataMember
 * are serialized, so PartitionId and the Partition navigation stay out of the payload. Name is
 * required, at most 60 characters, and may not contain any of the listed punctuation characters.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class PhotoBadgeImage : IActor, ISoftDeletable
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        [DataMember]
        [StringLength(60, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Computed from DeletedOn, neither stored nor serialized; clearing DeletedOn makes the
        /// image count as not deleted again.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn.HasValue; }

        [ForeignKey(nameof(Partition))]
        public int PartitionId { get; set; }

        public virtual Partition Partition { get; set; }

        [DataMember]
        public string Src { get; set; }
    }
}
