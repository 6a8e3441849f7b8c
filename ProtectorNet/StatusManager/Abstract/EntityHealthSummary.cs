/*
 * Carries GetSummary's report for one entity: its identity, worst health, earliest report time and
 * one issue per non-Ok state with a localized message.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract
{
    public class EntityHealthSummary
    {
        public StatusEntityCategory Category { get; set; }
        public string Name { get; set; }
        public int EntityId { get; set; }
        public string StatusId { get; set; }
        public DateTime? FirstReported { get; set; }
        public HealthStatus Health { get; set; }
        public List<EntityHealthIssue> Issues { get; set; }
        /// <summary>
        /// Copies category, id and status id from the entity and starts at Ok; Name stays unset.
        /// </summary>
        public EntityHealthSummary(IStatusEntity entity) : this()
        {
            this.Category = entity.Category;
            this.EntityId = entity.EntityId;
            this.StatusId = entity.StatusId;
            this.Health = HealthStatus.Healthy;
        }
        /// <summary>
        /// Makes sure Issues is never null, so issues can be appended at once.
        /// </summary>
        public EntityHealthSummary() 
        {
            Issues = new List<EntityHealthIssue>();
        }
    }
    public class EntityHealthIssue
    {
        public string Prop { get; set; }
        public string Value { get; set; }
        public HealthStatus Status { get; set; }
        public string Message { get; set; }
    }
}
