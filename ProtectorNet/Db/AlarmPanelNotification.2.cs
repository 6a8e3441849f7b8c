using Newtonsoft.Json;
using ProtectorNet.Db.Alarm;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="AlarmPanelNotification" />.
    /// </summary>
    [DataContract]
    [Table("AlarmPanelNotification")]
    public class AlarmPanelNotification
    {
        /// <summary>
        /// Gets or sets the instance of the <see cref="StoredNotification" /> of this <see cref="AlarmPanelNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="StoredNotification" /> of this <see cref="AlarmPanelNotification" />.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="AlarmPanel" /> of this <see cref="AlarmPanelNotification" />.
        /// </summary>
        [ForeignKey(nameof(AlarmPanel))]
        [DataMember]
        public int AlarmPanelId { get; set; }

        /// <summary>
        /// Gets or sets the instance of the <see cref="AlarmPanel" /> of this <see cref="AlarmPanelNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel Panel { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="AlarmPanelNotification"/>
        /// </summary>
        public AlarmPanelNotification()
        {
        }
    }
}
