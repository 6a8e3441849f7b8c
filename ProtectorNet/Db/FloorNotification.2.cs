using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="FloorNotification" />.
    /// </summary>
    [DataContract]
    public class FloorNotification
    {
        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="FloorNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="FloorNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Floor" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [ForeignKey(nameof(Floor))]
        [DataMember]
        public int FloorId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Floor" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Floor Floor { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="FloorNotification"/>
        /// </summary>
        public FloorNotification()
        {
        }
    }
}
