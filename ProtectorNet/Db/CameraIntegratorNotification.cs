/*
 * Associates a StoredNotification with a CameraIntegrator from the VMS namespace. The table shares
 * the notification's key, and its navigations are excluded from serialization, so clients see only
 * the ids.
 */
using ProtectorNet.Db.VMS;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table(nameof(CameraIntegratorNotification))]
    [DataContract]
    public class CameraIntegratorNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Primary key that doubles as the notification foreign key. A second row for the same
        /// notification would violate the key.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification)), DataMember]
        public long NotificationId { get; set; }

        [ForeignKey(nameof(CameraIntegrator)), DataMember]
        public int CameraIntegratorId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual CameraIntegrator CameraIntegrator { get; set; }
    }
}
