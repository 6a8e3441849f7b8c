/*
 * Holds a health report for one status entity: identifying fields, an overall health value and a
 * list of issues, each giving a property, its value, its status and a message. Both constructors
 * start Issues as an empty list. The entity-based constructor copies the category, id and status
 * id and sets health to Healthy.
 */
using System;
using System.Collections.Generic;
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

        public EntityHealthSummary()
        {
            Issues = new List<EntityHealthIssue>();
        }

        /// <summary>
        /// Name and FirstReported are not copied from the entity, so they stay null until set
        /// separately.
        /// </summary>
        public EntityHealthSummary(IStatusEntity entity)
        {
            Category = entity.Category;
            EntityId = entity.EntityId;
            StatusId = entity.StatusId;
            Health = HealthStatus.Healthy;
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
