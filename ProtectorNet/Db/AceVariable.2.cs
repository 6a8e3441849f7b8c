/*
 * Key-value setting stored per partition: Key is the primary key of up to 255 characters, and
 * Value holds up to 1024; both are required.
 */
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AceVariable
    {
        [DataMember]
        [StringLength(255)]
        [Key]
        [Required]
        [IgnorePanelChange]
        public string Key { get; set; }

        [DataMember]
        [StringLength(1024)]
        [Required]
        [IgnorePanelChange]
        public string Value { get; set; }

        [DataMember]
        [Required]
        public int PartitionId { get; set; }

        /// <summary>
        /// Excluded from both DataContract and JSON output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }
    }
}
