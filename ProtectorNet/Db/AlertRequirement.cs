/*
 * One requirement on an alert notification, optionally naming an administrator, a rule group and
 * an administrator permission of at most 50 characters, with an integer Priority.
 * AlertNotificationId ties it to its alert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AlertRequirement
    {
        [Key]
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long AlertNotificationId { get; set; }
        [ForeignKey("AlertNotificationId")]
        public virtual AlertNotification AlertNotification { get; set; }

        [DataMember]
        public int? AdministratorId { get; set; }
        [ForeignKey("AdministratorId")]
        public virtual Administrator Administrator { get; set; }

        [DataMember]
        public int? RuleGroupId { get; set; }
        [ForeignKey("RuleGroupId")]
        public virtual RuleGroup RuleGroup { get; set; }

        [DataMember]
        [StringLength(50)]
        public string AdministratorPermission { get; set; }

        [DataMember]
        public int Priority { get; set; }
    }
}
