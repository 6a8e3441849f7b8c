/*
 * Links a StoredNotification to an Administrator, one row per notification in
 * AdministratorNotification. Only NotificationId and AdministratorId are serialized.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("AdministratorNotification")]
    public class AdministratorNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }
        /// <summary>
        /// Both the primary key and the foreign key to the notification, with no database-generated
        /// value, so the caller must set it from the notification's id.
        /// </summary>
        [DataMember, Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }
        [ForeignKey(nameof(Administrator)), DataMember]
        public int AdministratorId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual Administrator Administrator { get; set; }
    }
}
