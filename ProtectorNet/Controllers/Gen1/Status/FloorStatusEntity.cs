/*
 * Keeps the live status of one floor of an elevator: its override state and time-zone mode. Its ID
 * joins the elevator's ID, the Floor category and the entity ID. Readings are stored as text under
 * the property's own name. A floor has no children.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    [DataContract]
    public class FloorStatusEntity : BaseStatusEntity
    {
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Floor;

        [DataMember]
        public override string StatusId { get; }

        public FloorStatusEntity(Guid tenantId, int entityId, string entityType, ElevatorStatusEntity parent,
                                 ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
                                    : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;

            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.StatusId}::{StatusEntityCategory.Floor}::{entityId}";
        }

        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
            => throw new NotImplementedException($"{Category} has no children");

        #region Properties

        [Status(false)]
        [DataMember]
        public FloorStatus? Override
        {
            get => GetEnum<FloorStatus>(nameof(Override));
            set => UpdateState(nameof(Override), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public FloorTimeZoneMode? TimeZone
        {
            get => GetEnum<FloorTimeZoneMode>(nameof(TimeZone));
            set => UpdateState(nameof(TimeZone), value.ToString());
        }

        #endregion
    }
}
