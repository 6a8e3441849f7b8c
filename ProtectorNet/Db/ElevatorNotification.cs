/*
 * Associates a stored notification with an elevator. The row shares its primary key with the
 * notification and that key is assigned by the caller, so each notification carries at most one
 * elevator link.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class ElevatorNotification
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


        /// <summary>
        /// Non-nullable, so the elevator is required for the row to exist.
        /// </summary>
        [ForeignKey(nameof(Elevator))]
        [DataMember]
        [IgnorePanelChange]
        public int ElevatorId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Elevator Elevator { get; set; }
    }
}
