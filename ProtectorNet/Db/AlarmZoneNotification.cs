/*
 * Ties a StoredNotification to an AlarmZone. Serialized output holds only NotificationId and
 * AlarmZoneId, since the navigations are marked IgnoreDataMember and JsonIgnore.
 */
using ProtectorNet.Db.Alarm;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table(nameof(AlarmZoneNotification))]
    [DataContract]
    public class AlarmZoneNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Key and foreign key in one, with no generated value. At most one zone link exists per
        /// notification, and it must be inserted with that notification's id.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification)), DataMember]
        public long NotificationId { get; set; }

        [ForeignKey(nameof(AlarmZone)), DataMember]
        public int AlarmZoneId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual AlarmZone Zone { get; set; }
    }
}
