/*
 * Ties one integration device to a local record named by a type string and id, with the times it
 * was linked and unlinked. Deleting a link sets DeletedOn, and Deleted is computed from that stamp
 * without a column.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("LocksetIntegrationDeviceLinks")]
    public class LocksetIntegrationDeviceLink : ISoftDeletable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember]
        public int Id { get; set; }

        [Required]
        [DataMember]
        public int IntegrationDeviceId { get; set; }

        /// <summary>
        /// Type and id together identify the local row; with no foreign key, the database does not
        /// check that the row exists.
        /// </summary>
        [Required]
        [StringLength(32)]
        [DataMember]
        public string? LocalEntityType { get; set; }

        [Required]
        [DataMember]
        public int LocalEntityId { get; set; }

        [Required]
        [DataMember]
        public DateTime LinkedAt { get; set; }

        [DataMember]
        public DateTime? UnlinkedAt { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn != null;

        [IgnoreDataMember]
        [JsonIgnore]
        [ForeignKey(nameof(IntegrationDeviceId))]
        public virtual LocksetIntegrationDevice? Device { get; set; }
    }
}
