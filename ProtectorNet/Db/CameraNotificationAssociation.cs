/*
 * Stores camera capture details for one stored notification: the device text, the time text and
 * whether a snapshot exists. The row shares the notification's key, which the caller sets rather
 * than the database, so there is at most one row per notification.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    /// <summary>
    /// Only DataMember members are serialized, so the Notification navigation stays out of
    /// payloads.
    /// </summary>
    [DataContract]
    public class CameraNotificationAssociation
    {

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Must equal an existing StoredNotification Id, since it is also the foreign key to it.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Camera association device that is going to be captured
        /// </summary>
        [DataMember]
        [Required]
        [MaxLength(2048)]
        public string CameraAssociationDevice { get; set; }

        /// <summary>
        /// Camera association time is a MSSQL Datetime, in its format and formatted in the 
        /// Camera Project's current culture
        /// </summary>
        [DataMember]
        [MaxLength(512)]
        public string CameraAssociationTime { get; set; }

        /// <summary>
        /// Flags whether we have a snapshot for this notification
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        public bool HasSnapshot { get; set; }
    }
}
