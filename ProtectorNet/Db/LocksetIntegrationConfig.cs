/*
 * Holds the settings of one lock-vendor integration for a single site and partition, with
 * vendor-specific settings kept as a JSON string and the discovered devices attached as a child
 * list. Devices point back here through IntegrationConfigId. Serializing a config carries its
 * devices without looping, because each device's back-reference is excluded from serialization.
 */
using ProtectorNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("LocksetIntegrationConfigs")]
    public class LocksetIntegrationConfig : IBelongToAPartition
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember]
        public int Id { get; set; }

        [Required]
        [DisplayName("Name")]
        [DataMember]
        public string? Name { get; set; }

        /// <summary>
        /// Plain column with no navigation property, unlike SiteId and PartitionId.
        /// </summary>
        [Required]
        [DisplayName("Customer")]
        [DataMember]
        public int CustomerId { get; set; }

        [Required]
        [DisplayName("Site")]
        [DataMember]
        public int SiteId { get; set; }

        [Required]
        [DisplayName("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [Required]
        [StringLength(64)]
        [DataMember]
        public string? IntegrationKey { get; set; }

        /// <summary>
        /// As with any DefaultValue attribute, the property still starts false until it is set.
        /// </summary>
        [Required]
        [DefaultValue(true)]
        [DataMember]
        public bool IsEnabled { get; set; }

        [Required]
        [DataMember]
        public string? ConfigJson { get; set; }

        [Required]
        [DataMember]
        public string? ExternalSiteId { get; set; }

        [Required]
        [DataMember]
        public DateTime CreatedAt { get; set; }

        [Required]
        [DataMember]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// This JsonIgnore is the System.Text.Json attribute imported above.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [ForeignKey(nameof(SiteId))]
        public virtual Site? Site { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [ForeignKey(nameof(PartitionId))]
        public virtual Partition? Partition { get; set; }

        [DataMember]
        public List<LocksetIntegrationDevice>? Devices { get; set; }
    }
}
