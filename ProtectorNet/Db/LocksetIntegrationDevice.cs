/*
 * Records one entity found at the lock vendor under an integration config, keyed by its
 * vendor-side id and optional parent id. It keeps the entity's last raw payload and the times it
 * was last seen or found missing. Rows are soft-deleted by stamping DeletedOn, and the computed
 * Deleted flag reads that stamp rather than a stored column.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db.LocksetIntegations;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("LocksetIntegrationDevices")]
    public class LocksetIntegrationDevice : ISoftDeletable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember]
        public int Id { get; set; }

        [Required]
        [DataMember]
        public int IntegrationConfigId { get; set; }

        [Required]
        [StringLength(32)]
        [DataMember]
        public string? EntityType { get; set; }

        [Required]
        [StringLength(128)]
        [DataMember]
        public string? ExternalEntityId { get; set; }

        [StringLength(128)]
        [DataMember]
        public string? ExternalKey { get; set; }

        [StringLength(128)]
        [DataMember]
        public string? ParentExternalEntityId { get; set; }

        [StringLength(256)]
        [DataMember]
        public string? DisplayName { get; set; }

        [Required]
        [StringLength(32)]
        [DataMember]
        public string? Status { get; set; }

        /// <summary>
        /// Not a DataMember, so serialized output omits it; new instances start as InSync.
        /// </summary>
        public VendorSyncStatus VendorSyncStatus { get; set; } = VendorSyncStatus.InSync;

        /// <summary>
        /// DateTimeOffset keeps the offset, unlike the DateTime audit stamps below.
        /// </summary>
        [DataMember]
        public DateTimeOffset? LastSeenAt { get; set; }

        [DataMember]
        public DateTimeOffset? MissingSince { get; set; }

        /// <summary>
        /// Copied into the door's IntegrationDataJson when a door is built from this record.
        /// </summary>
        [DataMember]
        public string? PayloadJson { get; set; }

        [Required]
        [DataMember]
        public DateTime CreatedAt { get; set; }

        [Required]
        [DataMember]
        public DateTime UpdatedAt { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [ForeignKey(nameof(IntegrationConfigId))]
        public virtual LocksetIntegrationConfig? IntegrationConfig { get; set; }

        /// <summary>
        /// Also not a DataMember, so neither DeletedOn nor Deleted appears in serialized output.
        /// </summary>
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn != null;
    }
}
