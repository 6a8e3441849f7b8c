/*
 * Entity for a named variable that belongs to one partition. Its string Key is the primary key and
 * is required along with Value, which holds the stored text.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AceVariable
    {
        [DataMember]
        [Key]
        [Required]
        [StringLength(255)]
        [IgnorePanelChange]
        public string Key { get; set; }

        [DataMember]
        [Required]
        [StringLength(1024)]
        [IgnorePanelChange]
        public string Value { get; set; }

        [DataMember]
        [Required]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }
    }
}
