/*
 * Attaches a stored notification to a panel output. The row is keyed by the notification's Id,
 * which the caller supplies, so at most one output row exists per notification.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class OutputNotification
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


        [ForeignKey(nameof(Output))]
        [DataMember]
        [IgnorePanelChange]
        public int OutputId { get; set; }

        /// <summary>
        /// OutputId refers to a PanelRelayConfiguration, the type this navigation exposes as
        /// Output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual PanelRelayConfiguration Output { get; set; }
    }
}
