/*
 * Live status record for one alarm panel, and the root of a tree with partition and zone records
 * below it. Values are kept as text in the base class's state map: setters store value.ToString(),
 * and getters parse the text back through GetEnum or GetDate. GetOrAddChild builds partition and
 * zone children on first request, and each child copies the panel's tenant and PartitionId.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Runtime.Serialization;

namespace ProtectorNet.Alarm.Abstract.Status
{
    [DataContract()]
#pragma warning disable CS0618 // Type or member is obsolete
    public class AlarmPanelStatusEntity : BaseStatusEntity
#pragma warning restore CS0618 // Type or member is obsolete
    {
        #region Properties
        #region Device type
        [DataMember()]
        public override StatusEntityCategory Category => StatusEntityCategory.AlarmPanel;

        [DataMember()]
        public override string StatusId { get; }

        #endregion

        #region Device data

        /// <summary>
        /// Assigning null stores an empty string, because ToString on an empty nullable returns "".
        /// The constructor sets this to Unknown.
        /// </summary>
        [StatusWarning(ConnectionStatus.Unknown)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public ConnectionStatus? Connection { get => GetEnum<ConnectionStatus>("Connection"); set => UpdateState("Connection", value.ToString()); }

        /// <summary>
        /// The setter writes the date with DateTime's culture-dependent default ToString format.
        /// </summary>
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public DateTime? ConnectionTime { get => GetDate("ConnectionTime"); set => UpdateState("ConnectionTime", value.ToString()); }
        #endregion
        #endregion

        #region Constructors
        public AlarmPanelStatusEntity(Guid tenantId, int entityId, int partitionId, string integrationId, string entityType, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
            : base(timeProvider, featureCache, null)
        {

            TenantId = tenantId;
            PartitionId = partitionId;
            EntityId = entityId;
            EntityType = entityType;

            StatusId = integrationId;
            Connection = ConnectionStatus.Unknown;
        }

        #endregion

        /// <summary>
        /// Checks this panel's _children map first. On a miss it asks the tracker for the same key,
        /// and only if the tracker also lacks it does it build the entity and subscribe it.
        /// Example: the first request for zone 5 creates, subscribes and caches it; a later request
        /// returns the cached zone, and its entityType argument is ignored.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId), (id) =>
             statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), (e) =>
             {
#pragma warning disable CS0618 // Type or member is obsolete
                 IStatusEntity newChild = CreateChildEntity(entityCategory, entityId, entityType);
#pragma warning restore CS0618 // Type or member is obsolete
                 statusTracker.Subscribe(newChild);
                 return newChild;
             })
            );
        }


        /// <summary>
        /// Accepts only the partition and zone categories. Any other category throws
        /// NotImplementedException out of GetOrAddChild.
        /// </summary>
        private IStatusEntity CreateChildEntity(StatusEntityCategory category, int entityId, string entityType)
        {
            return category switch
            {
                StatusEntityCategory.AlarmPartition => new AlarmPartitionStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                StatusEntityCategory.AlarmZone => new AlarmZoneStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                _ => throw new NotImplementedException($"{category} is not supported"),
            };
        }
    }
}
