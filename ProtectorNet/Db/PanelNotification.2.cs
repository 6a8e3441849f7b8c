using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="PanelNotification" />.
    /// </summary>
    [DataContract]
    public class PanelNotification
    {
        /// <summary>
        /// Gets or sets the instance of the <see cref="StoredNotification" /> of this <see cref="PanelNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="StoredNotification" /> of this <see cref="PanelNotification" />.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="HardwarePanel" /> of this <see cref="PanelNotification" />.
        /// </summary>
        [ForeignKey(nameof(Panel))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Gets or sets the instance of the <see cref="HardwarePanel" /> of this <see cref="PanelNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual HardwarePanel Panel { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="PanelNotification"/>
        /// </summary>
        public PanelNotification()
        {
        }
    }
}
