/*
 * Keeps the live status of one input on a panel: its wiring state, whether it is overridden and
 * its time-zone mode. Its ID joins the panel MAC address, the Input category and the entity ID.
 * Readings are stored as text under the property's own name. An input has no children.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    [DataContract]
    public class InputStatusEntity : BaseStatusEntity
    {
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Input;

        [DataMember]
        public override string StatusId { get; }

        public InputStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent,
                                 ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
                                    : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;

            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.MacAddress}::{StatusEntityCategory.Input}::{entityId}";
        }

        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
            => throw new NotImplementedException($"{Category} has no children");

        #region Properties

        [Status(false)]
        [StatusCritical(InputStatus.Short, InputStatus.NotConnected)]
        [DataMember]
        public InputStatus? Status
        {
            get => GetEnum<InputStatus>(nameof(Status));
            set => UpdateState(nameof(Status), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public bool? Override
        {
            get => GetBool(nameof(Override));
            set => UpdateState(nameof(Override), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public InputTimeZoneMode? TimeZone
        {
            get => GetEnum<InputTimeZoneMode>(nameof(TimeZone));
            set => UpdateState(nameof(TimeZone), value.ToString());
        }

        #endregion
    }
}
