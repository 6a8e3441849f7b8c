using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="MessageNotification" />.
    /// </summary>
    [DataContract]
    public class MessageNotification
    {
        /// <summary>
        /// Gets or sets the instance of the <see cref="StoredNotification" /> of this <see cref="MessageNotification" />.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="StoredNotification" /> of this <see cref="MessageNotification" />.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// Gets or sets the message of the <see cref="MessageNotification" />.
        /// </summary>
        [Required]
        [MaxLength(1024)]
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="MessageNotification"/>
        /// </summary>
        public MessageNotification()
        {
        }
    }
}
