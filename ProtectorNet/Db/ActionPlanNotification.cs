/*
 * Links one stored notification to one action plan. NotificationId is both the primary key and the
 * foreign key to StoredNotification and is never generated, so it must carry the parent's Id and a
 * notification can have at most one such row.
 */
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    [DataContract]
    public class ActionPlanNotification
    {

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual StoredNotification Notification { get; set; }

        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        [IgnorePanelChange]
        public long NotificationId { get; set; }


        /// <summary>
        /// Non-nullable, so the link always names an action plan.
        /// </summary>
        [ForeignKey(nameof(ActionPlan))]
        [DataMember]
        [IgnorePanelChange]
        public int ActionPlanId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual ActionPlan ActionPlan { get; set; }
    }
}
