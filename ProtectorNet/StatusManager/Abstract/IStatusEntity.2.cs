/*
 * Defines a status entity as a node in a tree, with a parent, read-only children and an identity
 * made of tenant, partition, type and id. Each entity keeps a dictionary of named states, update
 * timestamps and an optional health value. Callers set values through UpdateState, take states out
 * through DequeueState and read health through GetHealthSummary or GetSummary, while Changed
 * raises change notices.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract
{
    public interface IStatusEntity
    {
        IStatusEntity Parent { get; }

        StatusEntityCategory Category { get; }

        Guid TenantId { get; }

        /// <summary>
        /// The public modifier on these members changes nothing, because interface members are
        /// public by default.
        /// </summary>
        public int PartitionId { get; }

        public string EntityType { get; }

        public int EntityId { get; }

        string StatusId { get; }

        DateTime LastUpdated { get; }
        
        DateTime? FirstUpdate { get; }
        
        DateTime? LastHealthChange { get; }

        HealthStatus? Health { get; }

        IReadOnlyDictionary<string, State> States { get; }

        IReadOnlyList<IStatusEntity> Children { get; }

        event EventHandler<StatusChangedEventArgs> Changed;
        
        IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null);

        bool UpdateState(string stateId, object stateValue, DateTime? occurredAt = null);

        IReadOnlyDictionary<string, State> DequeueState(out DateTime? firstUpdate);

        HealthStatus GetHealthSummary(bool checkParent = true);

        EntityHealthSummary GetSummary();
    }
}
