using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="OutputNotification" />.
    /// </summary>
    [DataContract]
    public class OutputNotification
    {
        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="OutputNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="OutputNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Output" />.
        /// </summary>
        [IgnorePanelChange]
        [ForeignKey(nameof(Output))]
        [DataMember]
        public int OutputId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Output" />.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual PanelRelayConfiguration Output { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="OutputNotification"/>
        /// </summary>
        public OutputNotification()
        {
        }
    }
}
