/*
 * Joins a StoredNotification to a CameraProfile one-to-one through the notification's id. Only the
 * ids reach DataContract or JSON output.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table(nameof(CameraProfileNotification))]
    [DataContract]
    public class CameraProfileNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Must be set to an existing StoredNotification id before saving, because
        /// DatabaseGeneratedOption.None stops the database from supplying it.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification)), DataMember]
        public long NotificationId { get; set; }

        [ForeignKey(nameof(CameraProfile)),DataMember]
        public int CameraProfileId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual CameraProfile CameraProfile { get; set; }
    }
}
