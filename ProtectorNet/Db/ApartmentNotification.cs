/*
 * Marks which Apartment a StoredNotification relates to, stored in ApartmentNotification with the
 * notification's id as key. Navigation properties stay out of DataContract and JSON payloads.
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
    [Table("ApartmentNotification")]
    public class ApartmentNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }
        /// <summary>
        /// The database does not generate this value. It must equal an existing notification id,
        /// which allows at most one apartment per notification.
        /// </summary>
        [DataMember, Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }
        [ForeignKey(nameof(Apartment)), DataMember]
        public int ApartmentId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual Apartment Apartment { get; set; }
    }
}
