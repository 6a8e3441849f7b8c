using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="UserNotification" />.
    /// </summary>
    [DataContract]
    public class UserNotification
    {
        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="UserNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="UserNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="User" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [ForeignKey(nameof(User))]
        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="User" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual User User { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="UserNotification"/>
        /// </summary>
        public UserNotification()
        {
        }
    }
}
