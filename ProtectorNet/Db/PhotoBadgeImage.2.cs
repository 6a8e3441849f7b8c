/*
 * Stores a named photo badge image that belongs to a partition, with its source kept in Src.
 * Deletion is soft: setting DeletedOn marks the row deleted, and Deleted is computed from it
 * rather than stored or serialized.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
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

        /// <summary>
        /// Name is required, at most 60 characters, and may not contain any of the listed
        /// punctuation characters.
        /// </summary>
        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation)
            )]
        [StringLength(
            60,
            ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation)

          )]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public DateTime? DeletedOn { set; get; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        [ForeignKey(nameof(Partition))]
        public int PartitionId { get; set; }
        /// <summary>
        /// Has no DataMember, so only PartitionId is stored for the relation and the navigation
        /// object stays out of the data contract.
        /// </summary>
        public virtual Partition Partition { get; set; }

        [DataMember]
        public string Src { get; set; }
    }
}
