using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="CameraNotificationAssociation" />.
    /// </summary>
    [DataContract]
    public class CameraNotificationAssociation
    {
        /// <summary>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="CameraNotificationAssociation" /> was stored.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="CameraNotificationAssociation" /> was stored.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Gets or sets the CameraAssociationDevice of the <see cref="CameraNotificationAssociation" />.
        /// </summary>
        [Required]
        [MaxLength(2048)]
        [DataMember]
        public string CameraAssociationDevice { get; set; }

        /// <summary>
        /// Gets or sets the CameraAssociationTime of the <see cref="CameraNotificationAssociation" />.
        /// </summary>
        [MaxLength(512)]
        [DataMember]
        public string CameraAssociationTime { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="CameraNotificationAssociation"/>
        /// </summary>
        public CameraNotificationAssociation()
        {
        }
    }
}
