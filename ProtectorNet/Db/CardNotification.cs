/*
 * Links a stored notification to one card. The row is keyed by the notification's Id, which must
 * come from the parent because the database does not generate it, and this allows one card row per
 * notification.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class CardNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        [IgnorePanelChange]
        public long NotificationId { get; set; }


        /// <summary>
        /// Non-nullable, so the card is required.
        /// </summary>
        [ForeignKey(nameof(Card))]
        [DataMember]
        [IgnorePanelChange]
        public int CardId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Card Card { get; set; }

    }
}
