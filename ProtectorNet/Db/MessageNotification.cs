/*
 * Stores free text for a stored notification in a row keyed by the notification's Id. The caller
 * supplies that key, so each notification holds at most one message.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class MessageNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Must match an existing StoredNotification Id, as it is also the foreign key.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// The message associatd to this notification
        /// </summary>
        [DataMember]
        [Required]
        [MaxLength(1024)]
        public string Message { get; set; }
    }
}
