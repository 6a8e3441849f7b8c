/*
 * Stores one customer's directory domain settings; the string length limits size the EF Core
 * columns and are checked by annotation validation.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class LDAPDomainConfiguration
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The only required string here; every other name may be null.
        /// </summary>
        [DataMember]
        [Required]
        [StringLength(255)]
        public string DomainFQDN { get; set; }

        [DataMember]
        [StringLength(255)]
        public string ServerFQDN { get; set; }

        [DataMember]
        [StringLength(255)]
        public string ForestFQDN { get; set; }

        [DataMember]
        [StringLength(1024)]
        public string GroupRootOU { get; set; }

        [DataMember]
        [StringLength(255)]
        public string NetBiosName { get; set; }

        [DataMember]
        [StringLength(1024)]
        public string UpnSuffixes { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not set the property, so a new instance starts
        /// false until assigned.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        public bool Enabled { get; set; }

        [DataMember]
        public bool IsPrimary { get; set; }

        [DataMember]
        public DateTime? LastSync { get; set; }

        /// <summary>
        /// Hidden from serialization and binding; CustomerId carries the link instead.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }
    }
}
