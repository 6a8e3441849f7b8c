/*
 * Links a StoredNotification to the AlarmServer it concerns. Only the two ids are serialized,
 * because both navigation properties carry IgnoreDataMember and JsonIgnore.
 */
using ProtectorNet.Db.Alarm;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table(nameof(AlarmServerNotification))]
    [DataContract]
    public class AlarmServerNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// This is a shared primary key. The row reuses its notification's id instead of a
        /// generated one, so the id must be set before insert, and each notification can have only
        /// one row here.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification)), DataMember]
        public long NotificationId { get; set; }

        [ForeignKey(nameof(AlarmServer)), DataMember]
        public int AlarmServerId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual AlarmServer AlarmServer { get; set; }
    }
}
