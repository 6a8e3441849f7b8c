using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="AreaNotification" />.
    /// </summary>
    [DataContract]
    public class AreaNotification
    {
        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="AreaNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="AreaNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Area" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [ForeignKey(nameof(Area))]
        [DataMember]
        public int AreaId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Area" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Area Area { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="AreaNotification"/>
        /// </summary>
        public AreaNotification()
        {
        }
    }
}
