/*
 * Connects a StoredNotification to an Intercom in the IntercomNotification table. Serialization
 * carries the two ids and skips both navigations.
 */
using ProtectorNet.Db.Intercoms;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("IntercomNotification")]
    public class IntercomNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }
        /// <summary>
        /// Shared with StoredNotification and never generated. This allows one intercom link per
        /// notification, inserted with that notification's id.
        /// </summary>
        [DataMember, Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }
        [ForeignKey(nameof(Intercom)),DataMember]
        public int IntercomId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual Intercom Intercom { get; set; }
    }
}
