/*
 * Keeps the live status of one output (relay) on a panel: whether it is overridden and its
 * time-zone mode, on or off. Its ID joins the panel MAC address, the Output category and the
 * entity ID. Readings are stored as text under the property's own name. An output has no children.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    [DataContract]
    public class OutputStatusEntity : BaseStatusEntity
    {
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Output;

        [DataMember]
        public override string StatusId { get; }

        public OutputStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent,
                                  ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
                                    : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;

            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.MacAddress}::{StatusEntityCategory.Output}::{entityId}";
        }

        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
            => throw new NotImplementedException($"{Category} has no children");

        #region Properties

        [Status(false)]
        [DataMember]
        public bool? Override
        {
            get => GetBool(nameof(Override));
            set => UpdateState(nameof(Override), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public OutputTimeZoneMode? TimeZone
        {
            get => GetEnum<OutputTimeZoneMode>(nameof(TimeZone));
            set => UpdateState(nameof(TimeZone), value.ToString());
        }

        #endregion
    }
}
