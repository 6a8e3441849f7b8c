/*
 * Records which reader a stored notification concerns. The row's key is the notification's Id,
 * copied in rather than generated, so each notification has at most one reader link.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class ReaderNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [IgnorePanelChange]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }


        /// <summary>
        /// Non-nullable, so a reader must always be named.
        /// </summary>
        [ForeignKey(nameof(Reader))]
        [DataMember]
        [IgnorePanelChange]
        public int ReaderId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Reader Reader { get; set; }
    }
}
