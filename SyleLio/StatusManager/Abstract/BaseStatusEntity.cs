/*
 * Tracks named state values for one status entity, classifies each value as Critical, Warning or
 * Healthy from per-category metadata, and rolls that health up through child entities and parents.
 * UpdateState writes a value under a lock, recomputes the entity's health when a state's health
 * changes, and then raises Changed outside the lock. GetHealthSummary climbs the Parent chain
 * whenever an entity's own health changes. DequeueState hands out the states changed since
 * FirstUpdate and clears that marker, so the next accepted update starts a new batch.
 */
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract;

[DataContract]
public abstract class BaseStatusEntity : IStatusEntity
{
    protected readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Keyed by state id, with one State object per id that is changed in place.
    /// </summary>
    protected readonly ConcurrentDictionary<string, State> _states;
    /// <summary>
    /// Keyed by the string built in GetChildKey.
    /// </summary>
    protected readonly ConcurrentDictionary<string, IStatusEntity> _children;
    
    [DataMember]
    public abstract StatusEntityCategory Category { get; }

    [DataMember]
    public abstract string StatusId { get; }

    public abstract IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory,
        int entityId, string? entityType = null);

    [IgnoreDataMember]
    public IStatusEntity? Parent { get; protected set; }
    
    [IgnoreDataMember] 
    public Guid TenantId { get; protected set; }
    
    public int PartitionId { get; protected set; }

    [DataMember] 
    public string? EntityType { get; protected set; }
    
    [DataMember] 
    public int EntityId { get; protected set; }

    [DataMember] 
    public DateTime LastUpdated { get; protected set; }
    /// <summary>
    /// Set only by GetHealthSummary, and only when the computed health differs from Health.
    /// </summary>
    public DateTime? LastHealthChange { get; set; }
    
    [DataMember]
    public DateTime? FirstUpdate { get; protected set; }

    [IgnoreDataMember] 
    public IReadOnlyDictionary<string, State> States => _states;

    [IgnoreDataMember]
    public IReadOnlyList<IStatusEntity> Children => _children.Values as IReadOnlyList<IStatusEntity>;
    
    public HealthStatus? Health { get; set; }
    public event EventHandler<StatusChangedEventArgs> Changed;
    /// <summary>
    /// Guards state mutation and FirstUpdate, so UpdateState and DequeueState do not interleave.
    /// </summary>
    private readonly object _lock = new();
    
    protected BaseStatusEntity(ITimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
        _states = new ConcurrentDictionary<string, State>();
        _children = new ConcurrentDictionary<string, IStatusEntity>();
    }

    public bool UpdateState(string stateId, object stateValue, DateTime? occurredAt = default)
    {
        if (!occurredAt.HasValue)
        {
            occurredAt = _timeProvider.UtcNow();
        }

        var state = _states.GetOrAdd(stateId, (id) => new State
        {
            Id = id,
        });
       
        // Values are compared as strings, so 5 and "5" count as equal. An unchanged value returns
        // false before the metadata lookup.
        if (state.Value == stateValue.ToString()) return false;
        // An unknown state id throws, but only once the value differs from what is stored.
        if (!StatusMetadataCache.TryGetPropertyMetadata(stateId, this.Category, out var metadata))
            throw new ArgumentOutOfRangeException(nameof(stateId), $"StateId {stateId} not found in metadata cache.");
        // The update applies only if occurredAt is later than the occurredAt of the last applied update.
        // Equal or earlier times are dropped and return false.
        if (state.Timestamp == null || state.Timestamp < occurredAt)
        {
            lock (_lock)
            {
                // Rechecked under the lock because another thread may have applied a newer or
                // identical value after the unlocked check.
                if (state.Value == stateValue.ToString() || (state.Timestamp != null && state.Timestamp >= occurredAt)) return false;
                var utcNow = _timeProvider.UtcNow();
                // Marks the start of the batch that DequeueState will collect.
                FirstUpdate ??= utcNow;
                state.Value = stateValue.ToString();
                state.Timestamp = occurredAt;
                state.LastUpdated = utcNow;
                LastUpdated = utcNow;
                var health = state.Health;

                // Criticals is checked first, so a value listed as both Critical and Warning is
                // treated as Critical.
                if (metadata.Criticals.Contains(state.Value))
                {
                    state.Health = HealthStatus.Critical;
                }
                else if (metadata.Warning.Contains(state.Value))
                {
                    state.Health = HealthStatus.Warning;
                }
                else
                {
                    state.Health = HealthStatus.Healthy;
                }

                if (health != state.Health)
                {
                    // The entity's health is recomputed only when this state's health changed,
                    // which can in turn update parents.
                    GetHealthSummary();
                }
            }
            // Raised after the lock is released, so handlers never run while the lock is held.
            Changed?.Invoke(this, new StatusChangedEventArgs
            {
                StateId = stateId,
                StateValue = stateValue.ToString(),
                OccurredOn = occurredAt.Value,
                Health = state.Health
            });
            return true;
        }

        return false;
    }

    public IReadOnlyDictionary<string, State> DequeueState(out DateTime? firstUpdate)
    {
        Dictionary<string, State> states;
        lock (_lock)
        {
            // Returns an empty dictionary when nothing has been accepted since the last dequeue.
            if (FirstUpdate == null)
            {
                firstUpdate = null;
                return new Dictionary<string, State>();
            }

            firstUpdate = FirstUpdate.Value;
            // Selects states updated at or after the batch start. For example, with FirstUpdate at
            // 10:00, states last updated at 10:00 and 10:05 are returned and one updated at 9:50
            // is not.
            states = States
                .Where(e => e.Value.LastUpdated >= FirstUpdate.Value)
                .ToDictionary(
                    e => e.Key,
                    e => e.Value);

            // Clearing the marker lets the next accepted update open a new batch.
            FirstUpdate = null;
        }

        return states;
    }

    public HealthStatus GetHealthSummary(bool checkParent = true)
    {
        var health = HealthStatus.Healthy;

        // Critical in any state or direct child wins over Warning. A child whose Health is still
        // null counts as neither.
        if (States.Values.Any(e => e.Health == HealthStatus.Critical) ||
            Children.Any(e => e.Health == HealthStatus.Critical))
        {
            health = HealthStatus.Critical;
        }
        else if (States.Values.Any(e => e.Health == HealthStatus.Warning) ||
                 Children.Any(e => e.Health == HealthStatus.Warning))
        {
            health = HealthStatus.Warning;
        }

        if (this.Health != health)
        {
            Health = health;
            LastHealthChange = _timeProvider.UtcNow();
            // Passing false recomputes only this entity and does not notify the parent.
            if (checkParent)
            {
                // The parent re-aggregates its own children, so a change can spread up to the
                // root.
                Parent?.GetHealthSummary();
            }
        }

        return health;
    }

    public EntityHealthSummary GetSummary()
    {
        var summary = new EntityHealthSummary(this);
        DateTime? firstReported = null;
        // Only unhealthy states become issues. The summary's health is raised to the worst of
        // them.
        foreach (var state in States.Values.Where(e => e.Health != HealthStatus.Healthy))
        {
            if (state.Health > summary.Health)
            {
                summary.Health = state.Health;
            }

            // Keeps the earliest timestamp among unhealthy states. A null Timestamp never replaces
            // a stored value because lifted comparisons with null are false.
            if (firstReported == null || firstReported > state.Timestamp)
            {
                firstReported = state.Timestamp;
            }

            summary.Issues.Add(new EntityHealthIssue
            {
                Prop = state.Id,
                Value = state.Value,
                Status = state.Health,
                Message = $"{state.Id} is {state.Value}"
            });
        }

        summary.FirstReported = firstReported;
        return summary;
    }

    protected T? GetEnum<T>(string stateId) where T : struct
    {
        if (!_states.TryGetValue(stateId, out var val)) return null;
        // Parsing ignores case, so "critical" matches Critical. A missing or unparsable value
        // yields null.
        if (!Enum.TryParse(val.Value, true, out T result)) return null;
        return result;
    }

    protected DateTime? GetDate(string stateId)
    {
        if (!_states.TryGetValue(stateId, out var val)) return null;
        if (!DateTime.TryParse(val.Value, out var result)) return null;
        return result;
    }

    protected int? GetInt(string stateId)
    {
        if (!_states.TryGetValue(stateId, out var val)) return null;
        if (!int.TryParse(val.Value, out var result)) return null;
        return result;
    }

    protected double? GetDouble(string stateId)
    {
        if (!_states.TryGetValue(stateId, out var val)) return null;
        if (!double.TryParse(val.Value, out var result)) return null;
        return result;
    }

    protected bool? GetBool(string stateId)
    {
        if (!_states.TryGetValue(stateId, out var val)) return null;
        if (!bool.TryParse(val.Value, out var result)) return null;
        return result;
    }
    
    /// <summary>
    /// Combines this entity's tenant, category and id with the child's category and id. For
    /// example, two children with id 7 in different categories get different keys.
    /// </summary>
    protected virtual string GetChildKey(StatusEntityCategory category, int entityId) =>
        $"{TenantId}:{Category}:{EntityId}:{category}:{entityId}";
}
