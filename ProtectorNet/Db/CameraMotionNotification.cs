/*
 * Extends a StoredNotification with a RuleId and eighteen long values, Y0 to Y17, and uses the
 * notification's id as its key. It has no navigation to a rule, only the plain RuleId value.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    public class CameraMotionNotification
    {
        [IgnoreDataMember, JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// Supplied from the notification, not generated, so this row cannot exist without its
        /// notification.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey(nameof(Notification)), DataMember]
        public long NotificationId { get; set; }

        /// <summary>
        /// Has no ForeignKey attribute, so it is stored as a plain int with no relationship
        /// declared here.
        /// </summary>
        [DataMember]
        public int RuleId { get; set; }
        /// <summary>
        /// Y0 through Y17 are eighteen separate columns rather than a collection, so changing how
        /// many there are changes the table schema.
        /// </summary>
        [DataMember]
        public long Y0 { get; set; }
        [DataMember]
        public long Y1 { get; set; }
        [DataMember]
        public long Y2 { get; set; }
        [DataMember]
        public long Y3 { get; set; }
        [DataMember]
        public long Y4 { get; set; }
        [DataMember]
        public long Y5 { get; set; }
        [DataMember]
        public long Y6 { get; set; }
        [DataMember]
        public long Y7 { get; set; }
        [DataMember]
        public long Y8 { get; set; }
        [DataMember]
        public long Y9 { get; set; }
        [DataMember]
        public long Y10 { get; set; }
        [DataMember]
        public long Y11 { get; set; }
        [DataMember]
        public long Y12 { get; set; }
        [DataMember]
        public long Y13 { get; set; }
        [DataMember]
        public long Y14 { get; set; }
        [DataMember]
        public long Y15 { get; set; }
        [DataMember]
        public long Y16 { get; set; }
        [DataMember]
        public long Y17 { get; set; }
    }
}
