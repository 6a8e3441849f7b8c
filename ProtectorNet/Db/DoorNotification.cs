/*
 * Records which door a stored notification concerns. Its key is the notification's Id copied in,
 * not generated, so each notification has at most one door row, reached through
 * StoredNotification.DoorNotification.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class DoorNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [IgnorePanelChange]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }


        [ForeignKey(nameof(Door))]
        [DataMember]
        [IgnorePanelChange]
        public int DoorId { get; set; }

        /// <summary>
        /// The navigation is typed DoorBase, the type DoorId refers to.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual DoorBase Door { get; set; }
    }
}
