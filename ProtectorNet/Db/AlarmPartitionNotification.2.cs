using Newtonsoft.Json;
using ProtectorNet.Db.Alarm;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="AlarmPartitionNotification" />.
    /// </summary>
    [DataContract]
    [Table("AlarmPartitionNotification")]
    public class AlarmPartitionNotification
    {
        /// <summary>
        /// Gets or sets the instance of the <see cref="StoredNotification" /> of this <see cref="AlarmPartitionNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="StoredNotification" /> of this <see cref="AlarmPartitionNotification" />.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="AlarmPartition" /> of this <see cref="AlarmPartitionNotification" />.
        /// </summary>
        [ForeignKey(nameof(AlarmPartition))]
        [DataMember]
        public int AlarmPartitionId { get; set; }

        /// <summary>
        /// Gets or sets the instance of the <see cref="AlarmPartition" /> of this <see cref="AlarmPartitionNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPartition Partition { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="AlarmPartitionNotification"/>
        /// </summary>
        public AlarmPartitionNotification()
        {
        }
    }
}
