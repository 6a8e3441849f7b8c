/*
 * Holds the alert data for a stored notification and shares its key. NotificationId is both
 * primary key and foreign key to StoredNotification and is not database-generated, so it must be
 * set to the notification's id before saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AlertNotification
    {
        [DataMember]
        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Required and at most 4 characters long.
        /// </summary>
        [DataMember]
        [Required]
        [StringLength(4)]
        public string Specifications { get; set; }

        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey("Notification")]
        public long NotificationId { get; set; }
        [IgnoreDataMember]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [ForeignKey("AlertRule")]
        public int AlertRuleId { get; set; }
        [IgnoreDataMember]
        public virtual AlertRule AlertRule { get; set; }

        /// <summary>
        /// Both collections start empty, so items can be added to a new alert without null checks.
        /// </summary>
        public virtual ICollection<AlertRequirement> Requirements { get; set; } = new List<AlertRequirement>();
        public virtual ICollection<AlertAcknowledgement> Acknowledgements { get; set; } = new List<AlertAcknowledgement>();
    }
}
