/*
 * Links a stored notification to a floor using a one-to-one row keyed by the notification's Id.
 * The database never generates that key, so it must be taken from the saved or tracked parent.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class FloorNotification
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
        /// Required foreign key to the floor.
        /// </summary>
        [ForeignKey(nameof(Floor))]
        [DataMember]
        [IgnorePanelChange]
        public int FloorId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Floor Floor { get; set; }
    }
}
