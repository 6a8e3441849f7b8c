using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="InputNotification" />.
    /// </summary>
    [DataContract]
    public class InputNotification
    {
        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="InputNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="InputNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Input" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [ForeignKey(nameof(Input))]
        [DataMember]
        public int InputId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Input" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual PanelInputConfiguration Input { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="InputNotification"/>
        /// </summary>
        public InputNotification()
        {
        }
    }
}
