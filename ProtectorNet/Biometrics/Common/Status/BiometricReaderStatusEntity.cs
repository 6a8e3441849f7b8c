/*
 * Holds one biometric reader's status under its integrator: its connection state, start and
 * connection times, a configuration state and the last update date. Each value is stored and read
 * through the base entity's state helpers by property name.
 */
using System.Runtime.Serialization;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Biometrics.Common.Status
{
    /// <summary>
    /// Created through the integrator entity's GetOrAddChild. It takes the parent's partition and
    /// builds StatusId from the parent's EntityId; for example, integrator 7 and reader 12 give
    /// 7::BioReader::12.
    /// </summary>
    [DataContract]
    public class BiometricReaderStatusEntity : BaseStatusEntity
    {

        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.BiometricReader;

        [DataMember]
        public override string StatusId { get; }

        public BiometricReaderStatusEntity(Guid tenantId, int entityId, string entityType, BiometricIntegratorStatusEntity parent, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
            : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;
            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.EntityId}::BioReader::{entityId}";
        }

        [Status(true)]
        [DataMember]
        [StatusWarning(BiometricReaderConnectionStatus.Offline)]
        public BiometricReaderConnectionStatus? Connection
        {
            get { return GetEnum<BiometricReaderConnectionStatus>(nameof(Connection)); }
            set { UpdateState(nameof(Connection), value); }
        }

        [Status()]
        [DataMember]
        public DateTime? StartTime
        {
            get { return GetDate(nameof(StartTime)); }
            set { UpdateState(nameof(StartTime)!, value); }
        }

        [Status()]
        [DataMember]
        public DateTime? ConnectionTime
        {
            get { return GetDate(nameof(ConnectionTime)); }
            set { UpdateState(nameof(ConnectionTime)!, value); }
        }

        [Status()]
        [DataMember]
        public int? ConfigState
        {
            get { return GetInt(nameof(ConfigState)); }
            set { UpdateState(nameof(ConfigState)!, value); }
        }

        /// <summary>
        /// The configurator writes this value by name after each successful configuration, so it
        /// holds the time of the reader's last successful run.
        /// </summary>
        [Status()]
        [DataMember]
        public DateTime? UpdatedDate
        {
            get { return GetDate(nameof(UpdatedDate)); }
            set { UpdateState(nameof(UpdatedDate)!, value); }
        }



        /// <summary>
        /// Readers are the leaves of the status tree, so asking one for a child always throws.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string? entityType = default!)
        {
            throw new NotImplementedException();
        }
    }
}
