using Newtonsoft.Json;
using ProtectorNet.Db.Alarm;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="AlarmZoneNotification" />.
    /// </summary>
    [DataContract]
    [Table("AlarmZoneNotification")]
    public class AlarmZoneNotification
    {
        /// <summary>
        /// Gets or sets the instance of the <see cref="StoredNotification" /> of this <see cref="AlarmZoneNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="StoredNotification" /> of this <see cref="AlarmZoneNotification" />.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="AlarmZone" /> of this <see cref="AlarmZoneNotification" />.
        /// </summary>
        [ForeignKey(nameof(AlarmZone))]
        [DataMember]
        public int AlarmZoneId { get; set; }

        /// <summary>
        /// Gets or sets the instance of the <see cref="AlarmZone" /> of this <see cref="AlarmZoneNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmZone Zone { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="AlarmZoneNotification"/>
        /// </summary>
        public AlarmZoneNotification()
        {
        }
    }
}
