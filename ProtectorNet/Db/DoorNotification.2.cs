using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="DoorNotification" />.
    /// </summary>
    [DataContract]
    public class DoorNotification
    {
        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="DoorNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="DoorNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Door" />.
        /// </summary>
        [IgnorePanelChange]
        [ForeignKey(nameof(Door))]
        [DataMember]
        public int DoorId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Door" />.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual DoorBase Door { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="DoorNotification"/>
        /// </summary>
        public DoorNotification()
        {
        }
    }
}
