/*
 * Keeps the live status of one reader on a panel: its tamper and connection states, written by the
 * event processor from a panel's reader status events. Its ID joins the panel MAC address, the
 * Reader category and the reader's index on the panel. Readings are stored as text under the
 * property's own name. A reader has no children.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    [DataContract]
    public class ReaderStatusEntity : BaseStatusEntity
    {
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Reader;

        [DataMember]
        public override string StatusId { get; }

        public ReaderStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent,
                                  ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
                                    : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;

            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.MacAddress}::{StatusEntityCategory.Reader}::{entityId}";
        }

        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
            => throw new NotImplementedException($"{Category} has no children");

        #region Properties

        [Status(false)]
        [DataMember]
        public ReaderTamper? Tamper
        {
            get => GetEnum<ReaderTamper>(nameof(Tamper));
            set => UpdateState(nameof(Tamper), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public ReaderConnection? Connection
        {
            get => GetEnum<ReaderConnection>(nameof(Connection));
            set => UpdateState(nameof(Connection), value.ToString());
        }

        #endregion
    }
}
