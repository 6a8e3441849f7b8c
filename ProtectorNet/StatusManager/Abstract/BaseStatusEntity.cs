/*
 * Holds the live state values of one device entity for a tenant and rates each value's health as
 * it arrives. UpdateState looks up the value's metadata in StatusMetadataCache. It stores the
 * value only when it differs and is not older than what is held, rates it from the metadata's
 * value lists and numeric thresholds, and raises Changed. When a rating changes, GetHealthSummary
 * recomputes the entity's overall health from its feature-enabled states and its children, then
 * walks up through Parent while the result keeps changing. DequeueState hands out the states
 * touched since the last dequeue and starts a new batch, sharing one lock with UpdateState.
 */
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract.Entities;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace ProtectorNet.StatusManager.Abstract
{
    /// <summary>
    /// Under data contract serialization only the DataMember members are written; Parent, TenantId,
    /// States and Children are excluded, and so are PartitionId, LastHealthChange and Health, which
    /// carry no attribute.
    /// </summary>
    [DataContract]
    public abstract class BaseStatusEntity : IStatusEntity
    {
        protected readonly ITimeProvider _timeProvider;
        /// <summary>
        /// HasFeature returns false when this cache has no entry for the entity, which hides
        /// feature-bound states from the health checks.
        /// </summary>
        protected readonly IDeviceFeatureCache _featureCache;
        protected readonly IHealthSettingsManager _healthSettingsManager;

        /// <summary>
        /// Current state per state id, created on the first update from that id's metadata.
        /// </summary>
        protected readonly ConcurrentDictionary<string, State> _states;
        protected readonly ConcurrentDictionary<string, IStatusEntity> _children;

        [DataMember]
        public abstract StatusEntityCategory Category { get; }

        [DataMember]
        public abstract string StatusId { get; }

        public abstract IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null);

        [IgnoreDataMember]
        public IStatusEntity Parent { get; protected set; }

        [IgnoreDataMember]
        public Guid TenantId { get; protected set; }
        public int PartitionId { get; protected set; }

        [DataMember]
        public string EntityType { get; protected set; }

        [DataMember]
        public int EntityId { get; protected set; }

        [DataMember]
        public DateTime LastUpdated { get; protected set; }
        /// <summary>
        /// Set whenever GetHealthSummary changes Health.
        /// </summary>
        public DateTime? LastHealthChange { get; set; }

        [DataMember]
        public DateTime? FirstUpdate { get; protected set; }

        [IgnoreDataMember]
        public IReadOnlyDictionary<string, State> States { get => _states; }
        [IgnoreDataMember]
        public IReadOnlyList<IStatusEntity> Children { get => _children.Values as IReadOnlyList<IStatusEntity>; }

        /// <summary>
        /// Null until GetHealthSummary first runs; UpdateState uses that to force a first summary.
        /// </summary>
        public HealthStatus? Health { get; set; }

        /// <summary>
        /// Raised after each accepted update, outside the lock, with the new value and that state's
        /// health.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> Changed;

        /// <summary>
        /// healthSettingsManager is optional; without it the tenant overrides of the minimum
        /// thresholds are skipped.
        /// </summary>
        protected BaseStatusEntity(ITimeProvider timeProvider, IDeviceFeatureCache featureCache, IHealthSettingsManager healthSettingsManager = null)
        {
            _timeProvider = timeProvider;
            _featureCache = featureCache;
            _healthSettingsManager = healthSettingsManager;
            _states = new ConcurrentDictionary<string, State>();
            _children = new ConcurrentDictionary<string, IStatusEntity>();
        }

        /// <summary>
        /// Combines tenant, this entity's category and id, and the child's category and id, e.g.
        /// child category C id 7 under entity P id 3 gives "{tenant}:P:3:C:7"; children must be
        /// stored under this key for TryRemoveChild to find them.
        /// </summary>
        protected virtual string GetChildKey(StatusEntityCategory category, int entityId) => $"{TenantId}:{Category}:{EntityId}:{category}:{entityId}";

        public bool TryRemoveChild(StatusEntityCategory category, int id)
        {
            IStatusEntity entity;
            return _children.TryRemove(GetChildKey(category, id), out entity);
        }

        /// <summary>
        /// Serialises UpdateState's writes with DequeueState, so DequeueState cannot reset
        /// FirstUpdate in the middle of an update's writes.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Returns true only when the value was stored and Changed raised; stateValue must not be
        /// null since ToString is called on it, and occurredAt defaults to the current UTC time.
        /// </summary>
        public bool UpdateState(string stateId, object stateValue, DateTime? occurredAt = null)
        {
            if (!occurredAt.HasValue)
            {
                occurredAt = _timeProvider.UtcNow();
            }

            // Throws for any id with no metadata in this Category, which includes every id when
            // StatusMetadataCache.Load has not run yet.
            if (!StatusMetadataCache.TryGetPropertyMetadata(stateId, Category, out var metadata))
                throw new ArgumentOutOfRangeException(nameof(stateId), "StateId " + stateId + " not found in metadata cache.");

            // A new state takes its feature and supported types from metadata and has no timestamp
            // yet, so its first differing value is accepted.
            var state = _states.GetOrAdd(stateId, id => new State
            {
                Id = id,
                Feature = metadata.FeatureVal,
                SupportedTypes = metadata.SupportedTypes
            });
            // Values are compared as strings; an unchanged value returns false and leaves every
            // timestamp untouched.
            if (state.Value == stateValue.ToString()) return false;
            // Out-of-order updates are dropped: a held timestamp later than occurredAt returns
            // false, while an equal timestamp still lets the new value win.
            if (state.Timestamp is null || (state.Timestamp <= occurredAt))//The value has changed && we want to keep the latest value
            {
                lock (_lock)
                {
                    if (state.Value == stateValue.ToString() || (state.Timestamp is not null && state.Timestamp > occurredAt))
                        return false;
                    var now = _timeProvider.UtcNow();
                    // FirstUpdate marks the start of the batch DequeueState will return; it is set
                    // once per batch and cleared only by DequeueState.
                    if (!FirstUpdate.HasValue)
                    {
                        FirstUpdate = now;
                    }
                    
                    state.Value = stateValue.ToString();
                    state.Timestamp = occurredAt;
                    state.LastUpdated = now;
                    LastUpdated = now;
                    var prevHealth = state.Health;
                    // List rating comes first: a value in Criticals is Critical, else one in
                    // Warning is Warning, else Ok; the threshold checks below can override it.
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
                    
                    var warningMin = metadata.WarningMinValue;
                    var criticalMin = metadata.CriticalMinValue;
                    //Range settings
                    if (_healthSettingsManager is not null && metadata.HealthSetting.HasValue && _healthSettingsManager.TryGetSettings(TenantId, metadata.HealthSetting.Value, out var healthSetting))
                    {
                        // A tenant setting of zero leaves the attribute's threshold in place; a
                        // nonzero value replaces it for this rating.
                        if (healthSetting.WarningValue != 0)
                            warningMin = healthSetting.WarningValue;
                        if (healthSetting.CriticalValue != 0)
                            criticalMin = healthSetting.CriticalValue;
                    }

                    int numericValue;
                    // Minimum thresholds apply only to values that parse as int and are inclusive,
                    // with critical checked last so it wins, e.g. WarningMin 20 and CriticalMin 10
                    // make "15" Warning and "10" Critical, keep the list rating for "25" and skip
                    // "abc".
                    if ((warningMin != null || criticalMin != null) && int.TryParse(state.Value, out numericValue))
                    {
                        if (warningMin != null && numericValue <= warningMin)//If under the warning value
                            state.Health = HealthStatus.Warning;
                        if (criticalMin != null && numericValue <= criticalMin)//If under the critical value
                            state.Health = HealthStatus.Critical;
                    }
                    if ((metadata.WarningMaxValue != null || metadata.WarningMaxValue != null) && int.TryParse(state.Value, out numericValue))
                    {
                        // Strictly above WarningMaxValue is Warning, e.g. max 50 turns "51" to
                        // Warning but not "50".
                        if (metadata.WarningMaxValue != null && numericValue > metadata.WarningMaxValue)//If over the warning value
                            state.Health = HealthStatus.Warning;
                    }
                    
                    // Recomputes the entity summary only on the first rating or when this state's
                    // rating changed, which may also climb to parents.
                    if (!Health.HasValue || prevHealth != state.Health)
                        GetHealthSummary();
                }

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

        /// <summary>
        /// Tests the cached feature bitmask against featureVal; any shared bit counts, e.g.
        /// features 6 with featureVal 2 gives true and with 8 gives false.
        /// </summary>
        public bool HasFeature(long featureVal)
        {
            long features;
            if (!_featureCache.TryGetFeatures(this, out features))
                return false;

            return (features & featureVal) != 0;
        }

        /// <summary>
        /// Returns the states whose LastUpdated is at or after the batch start, puts that start in
        /// firstUpdate and clears FirstUpdate so the next update opens a new batch; with no open
        /// batch it returns an empty dictionary and null.
        /// </summary>
        public IReadOnlyDictionary<string, State> DequeueState(out DateTime? firstUpdate)
        {
            Dictionary<string, State> states;
            lock (_lock)
            {
                if (!FirstUpdate.HasValue)
                {
                    firstUpdate = null;
                    return new Dictionary<string, State>();
                }
                firstUpdate = FirstUpdate.Value;
                // The dictionary is new but holds the same State objects, so later updates show
                // through it.
                states = States.Where(e => e.Value.LastUpdated >= FirstUpdate.Value).ToDictionary(e => e.Key, e => e.Value);
                FirstUpdate = null;
            }
            return states;
        }

        /// <summary>
        /// Rates the entity from its own states and the stored Health of its children and saves the
        /// result; when the result changed it asks Parent to recompute, so a change climbs the tree
        /// until one level stays the same.
        /// </summary>
        public HealthStatus GetHealthSummary(bool checkParent = true)
        {
            var health = HealthStatus.Healthy;
            // Critical if any state whose feature this entity has is Critical, or any child is;
            // Warning needs the same but also that the state's SupportedTypes contains EntityType,
            // so a state with an empty list never raises Warning here; otherwise Ok.
            if (States.Values
                .Where(e => (!e.Feature.HasValue || HasFeature(e.Feature.Value)))
                .Any(e => e.Health == HealthStatus.Critical)
                ||
                this.Children.Any(e => e.Health == HealthStatus.Critical)
                )
            {
                health = HealthStatus.Critical;
            }
            else if (
                States.Values
                .Where(e => (!e.Feature.HasValue || HasFeature(e.Feature.Value)) && e.SupportedTypes.Contains(this.EntityType))
                .Any(e => e.Health == HealthStatus.Warning)
                ||
                this.Children.Any(e => e.Health == HealthStatus.Warning)
                )
            {
                health = HealthStatus.Warning;
            }
            if (Health != health)
            {
                Health = health;
                LastHealthChange = _timeProvider.UtcNow();
                // Passing false recomputes this entity without notifying Parent.
                if (checkParent)
                    Parent?.GetHealthSummary();
            }
            return health;
        }

        /// <summary>
        /// Reports only this entity's own non-Ok states, not its children, skipping states whose
        /// feature is missing or whose non-empty SupportedTypes lack EntityType.
        /// </summary>
        public EntityHealthSummary GetSummary()
        {
            var summary = new EntityHealthSummary(this);
            DateTime? firstReported = null;

            foreach (var state in States.Values.Where(e => e.Health != HealthStatus.Healthy && (!e.Feature.HasValue || HasFeature(e.Feature.Value))))
            {
                if (state.SupportedTypes.Count > 0 && !state.SupportedTypes.Contains(this.EntityType))
                {
                    continue;
                }
                // Keeps the highest HealthStatus seen by enum order, starting from Ok.
                if (state.Health > summary.Health)
                    summary.Health = state.Health;
                // FirstReported ends as the earliest Timestamp among the reported states.
                if (firstReported is null || firstReported > state.Timestamp)
                    firstReported = state.Timestamp;

                // The display name comes from the Prop_ resource for the state id and falls back
                // to the id itself.
                var name = ProtectorNet.Lang.PropName.ResourceManager.GetString("Prop_"+state.Id);
                if (string.IsNullOrEmpty(name))
                    name = state.Id;
                // The entity's property named after the state supplies the type name that prefixes
                // the value's resource key, e.g. type T and value "Open" give "T_Open"; the raw
                // value is used when no text exists.
                var propType = Nullable.GetUnderlyingType(this.GetType().GetProperty(state.Id).PropertyType);

                var value = ProtectorNet.Lang.Enums.ResourceManager.GetString($"{propType.Name}_{state.Value}");
                if (string.IsNullOrEmpty(value))
                    value = state.Value;
                summary.Issues.Add(new EntityHealthIssue
                {
                    Prop = state.Id,
                    Value = state.Value,
                    Status = state.Health,
                    Message = string.Format(ProtectorNet.Lang.Health.IssueSummary, name, value)
                });
            }
            summary.FirstReported = firstReported;
            return summary;
        }
        /// <summary>
        /// These typed getters return null when the state is absent or its value does not parse;
        /// GetEnum ignores case.
        /// </summary>
        protected T? GetEnum<T>(string stateId)
            where T : struct
        {
            State state;
            if (!_states.TryGetValue(stateId, out state))
                return null;
            T t;
            var result = Enum.TryParse<T>(state.Value, true, out t);
            return (result ? t : null);
        }

        protected DateTime? GetDate(string stateId)
        {
            State state;
            if (!_states.TryGetValue(stateId, out state))
                return null;
            DateTime t;
            // DateTime.TryParse uses the current culture, as does double.TryParse below.
            var result = DateTime.TryParse(state.Value, out t);
            return (result ? t : null);
        }
        protected int? GetInt(string stateId)
        {
            State state;
            if (!_states.TryGetValue(stateId, out state))
                return null;
            int t;
            var result = int.TryParse(state.Value, out t);
            return (result ? t : null);
        }

        protected uint? GetUint(string stateId)
        {
            State state;
            if (!_states.TryGetValue(stateId, out state))
                return null;
            uint t;
            var result = uint.TryParse(state.Value, out t);
            return (result ? t : null);
        }
        protected double? GetDouble(string stateId)
        {
            State state;
            if (!_states.TryGetValue(stateId, out state))
                return null;
            double t;
            var result = double.TryParse(state.Value, out t);
            return (result ? t : null);
        }
       
        protected bool? GetBool(string stateId)
        {
            State state;
            if (!_states.TryGetValue(stateId, out state))
                return null;
            bool t;
            var result = bool.TryParse(state.Value, out t);
            return (result ? t : null);
        }
    }
}
