/*
 * Links one stored notification to an alarm panel. The row is keyed by the notification's Id with
 * no generated value, so at most one such row exists per notification.
 */
using Newtonsoft.Json;
using ProtectorNet.Db.Alarm;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    /// <summary>
    /// The Table attribute fixes the table name whatever the context's property for this set is
    /// called.
    /// </summary>
    [DataContract]
    [Table("AlarmPanelNotification")]
    public class AlarmPanelNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }


        /// <summary>
        /// Non-nullable, so every row needs an alarm panel id.
        /// </summary>
        [ForeignKey(nameof(AlarmPanel))]
        [DataMember]
        public int AlarmPanelId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmPanel Panel { get; set; }
    }
}
