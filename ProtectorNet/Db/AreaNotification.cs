/*
 * Ties a stored notification to one area through a row keyed by the notification's own Id. That
 * key is supplied by the caller rather than generated, which allows at most one area link per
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
    public class AreaNotification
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
        /// Non-nullable, so every row must point at an existing area.
        /// </summary>
        [ForeignKey(nameof(Area))]
        [DataMember]
        [IgnorePanelChange]
        public int AreaId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Area Area { get; set; }
    }
}
