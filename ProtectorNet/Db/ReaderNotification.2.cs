using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="ReaderNotification" />.
    /// </summary>
    [DataContract]
    public class ReaderNotification
    {
        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="ReaderNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="ReaderNotification" /> was stored.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="Reader" />.
        /// </summary>
        [IgnorePanelChange]
        [ForeignKey(nameof(Reader))]
        [DataMember]
        public int ReaderId { get; set; }

        /// <summary>
        /// <see cref="IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="Reader" />.
        /// </summary>
        [IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Reader Reader { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="ReaderNotification"/>
        /// </summary>
        public ReaderNotification()
        {
        }
    }
}
