/*
 * Attaches a stored notification to a panel input. The row is keyed by the notification's Id with
 * no database generation, so at most one input row exists per notification.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class InputNotification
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


        [ForeignKey(nameof(Input))]
        [DataMember]
        [IgnorePanelChange]
        public int InputId { get; set; }

        /// <summary>
        /// InputId refers to a PanelInputConfiguration, the type this navigation exposes as Input.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual PanelInputConfiguration Input { get; set; }
    }
}
