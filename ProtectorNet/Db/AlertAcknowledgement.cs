/*
 * Records an administrator's acknowledgement of an alert notification: a required time and a
 * required message of at most 255 characters, linked by AdministratorId and AlertNotificationId,
 * with both navigations outside the data contract.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AlertAcknowledgement
    {
        [DataMember]
        [Required]
        public System.DateTime AcknowledgedOn { get; set; }

        [DataMember]
        [Required]
        [StringLength(255)]
        public string Message { get; set; }

        [DataMember]
        public int AdministratorId { get; set; }

        [ForeignKey("AdministratorId")]
        public virtual Administrator Administrator { get; set; }

        [DataMember]
        public long AlertNotificationId { get; set; }

        [ForeignKey("AlertNotificationId")]
        public virtual AlertNotification AlertNotification { get; set; }
    }
}
