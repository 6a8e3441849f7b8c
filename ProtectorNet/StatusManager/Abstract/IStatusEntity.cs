/*
 * Contract for one tracked entity in a tree: it has a parent and children and is tied to a tenant,
 * partition and category. It keeps named states, a health value and timestamps, and raises
 * Changed. UpdateState takes a value per state id. DequeueState returns the states together with
 * the time of the first update.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract;

public interface IStatusEntity
{
    public IStatusEntity Parent { get; }
    public StatusEntityCategory Category { get; }
    public Guid TenantId { get; }
    public int PartitionId { get; }
    public string EntityType { get; }
    public int EntityId { get; }
    public string StatusId { get; }
    public DateTime LastUpdated { get; }
    public DateTime? FirstUpdate { get; }
    public DateTime? LastHealthChange { get; }
    public HealthStatus? Health { get; }
    public IReadOnlyDictionary<String, State> States { get; }
    public IReadOnlyList<IStatusEntity> Children { get; }
    public event EventHandler<StatusChangedEventArgs>? Changed;
    public IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, String? entityType = null);
    public bool TryRemoveChild(StatusEntityCategory category, int id);
    public bool UpdateState(String stateId, Object? stateValue, DateTime? occurredAt = null);
    public IReadOnlyDictionary<String, State> DequeueState(out DateTime? firstUpdate);
    public HealthStatus GetHealthSummary(bool checkParent = true);
    public EntityHealthSummary GetSummary();
    /// <summary>
    /// featureVal is a long, so DoorFeatures or PanelFeatures flag values can be passed as numbers.
    /// </summary>
    public bool HasFeature(long featureVal);
}
