using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="ElevatorNotification" />.
    /// </summary>
    [DataContract]
    public class ElevatorNotification
    {
        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="ElevatorNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="ElevatorNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Elevator" />.
        /// </summary>
        [IgnorePanelChange]
        [ForeignKey(nameof(Elevator))]
        [DataMember]
        public int ElevatorId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Elevator" />.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Elevator Elevator { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="ElevatorNotification"/>
        /// </summary>
        public ElevatorNotification()
        {
        }
    }
}
