/*
 * Links a stored notification to one user. The notification's Id serves as both key and foreign
 * key and is never generated here, so one user row at most can exist per notification.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class UserNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        [IgnorePanelChange]
        public long NotificationId { get; set; }


        /// <summary>
        /// Non-nullable, so the user is required.
        /// </summary>
        [ForeignKey(nameof(User))]
        [DataMember]
        [IgnorePanelChange]
        public int UserId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual User User { get; set; }
    }
}
