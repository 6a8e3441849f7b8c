using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a model of <see cref="ActionPlanNotification" />.
    /// </summary>
    [DataContract]
    public class ActionPlanNotification
    {
        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="StoredNotification" /> the <see cref="ActionPlanNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual StoredNotification Notification { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets in which <see cref="NotificationId" /> the <see cref="ActionPlanNotification" /> was stored.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey(nameof(Notification))]
        public long NotificationId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the id of the <see cref="ActionPlan" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [ForeignKey(nameof(ActionPlan))]
        [DataMember]
        public int ActionPlanId { get; set; }

        /// <summary>
        /// <see cref="PanelChangeTracker.IgnorePanelChangeAttribute"/>
        /// Gets or sets the instance of the <see cref="ActionPlan" />.
        /// </summary>
        [PanelChangeTracker.IgnorePanelChange]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ActionPlan ActionPlan { get; set; }

        /// <summary>
        /// Initializes an instance of <see cref="ActionPlanNotification"/>
        /// </summary>
        public ActionPlanNotification()
        {
        }
    }
}
