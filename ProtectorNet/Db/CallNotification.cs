/*
 * Links a StoredNotification to a CallLog entry in CallNotification, keyed by the notification's
 * id, with navigations hidden from serialization.
 */
using ProtectorNet.Db.Intercoms;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("CallNotification")]
    public class CallNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }
        [DataMember, Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }
        /// <summary>
        /// A Guid, unlike the int ids used by the other notification link tables in this set.
        /// </summary>
        [ForeignKey(nameof(Call)), DataMember]
        public Guid CallId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual CallLog Call { get; set; }
    }
}
