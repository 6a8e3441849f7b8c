/*
 * Tracks an integrator's status, chiefly its completion percentage, and creates and caches its
 * reader child statuses. A child is looked up first in the entity's own map and then in the shared
 * tracker, and a newly created reader is subscribed to the tracker.
 */
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.DateHelpers;
using System.Runtime.Serialization;
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using System.Text.Json;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Common.Status
{
    /// <summary>
    /// The top-level status for one integrator. Its StatusId is the integration id string passed
    /// in, and the base receives no parent.
    /// </summary>
    [DataContract]
    public class BiometricIntegratorStatusEntity : BaseStatusEntity
    {

        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.BiometricIntegrator;

        [DataMember]
        public override string StatusId { get; }


        public BiometricIntegratorStatusEntity(Guid tenantId, int entityId, int partitionId, string integrationId, string entityType, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
            : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = partitionId;
            EntityId = entityId;
            EntityType = entityType;
            StatusId = integrationId;
        }

        [Status(false, BiometricIntegratorType.Suprema)]
        [DataMember]
        public string? Completion
        {
            get
            {
                // Returns the raw stored value, so an integrator that has never reported progress
                // yields null rather than 0.
                return _states.TryGetValue(nameof(Completion), out var state) ? state.Value : null;
            }
            set
            {
                UpdateState(nameof(Completion), value);
            }
        }

        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string? entityType = default!)
        {
            // The local map is checked first, and the tracker is asked only on a miss. The
            // tracker's factory, which creates and subscribes the reader, runs only when the
            // tracker has no entry for that key either.
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId), (string id) =>
            {
                return statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), (string d) =>
                {
                    var entity = CreateChildEntity(entityCategory, entityId, entityType!);

                    statusTracker.Subscribe(entity);

                    return entity;
                });

            });


        }

        /// <summary>
        /// Only BiometricReader children are supported; any other category throws
        /// NotImplementedException. When GetOrAddChild is called without an entity type, as the
        /// configurator does, the reader's EntityType is null.
        /// </summary>
        private IStatusEntity CreateChildEntity(StatusEntityCategory category, int entityId, string entityType)
        {
            return category switch
            {
                StatusEntityCategory.BiometricReader => new BiometricReaderStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                _ => throw new NotImplementedException($"{category} is not supported")
            };
        }
    }
}
