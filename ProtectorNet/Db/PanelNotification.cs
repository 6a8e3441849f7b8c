/*
 * Links a stored notification to one hardware panel. The notification's Id doubles as this row's
 * key and is never generated, so there is at most one panel link per notification.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class PanelNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }


        /// <summary>
        /// Non-nullable, so a panel must always be named.
        /// </summary>
        [ForeignKey(nameof(Panel))]
        [DataMember]
        public int PanelId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual HardwarePanel Panel { get; set; }
    }
}
