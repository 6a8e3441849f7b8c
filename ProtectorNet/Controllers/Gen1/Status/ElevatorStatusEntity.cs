/*
 * Keeps the status of an elevator on a panel and creates its floor records on demand. Its ID joins
 * the panel MAC address, the Elevator category and the entity ID. GetOrAddChild looks first in the
 * elevator's own child map, then in the shared status tracker. A FloorStatusEntity is built and
 * subscribed to the tracker only when the tracker has nothing under that key.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    [DataContract]
    public class ElevatorStatusEntity : BaseStatusEntity
    {
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Elevator;

        [DataMember]
        public override string StatusId { get; }

        /// <summary>
        /// Unlike a door, the elevator gives the base class null as its settings manager.
        /// </summary>
        public ElevatorStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent,
                                      ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
                                            : base(timeProvider, featureCache, null)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;

            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.MacAddress}::{StatusEntityCategory.Elevator}::{entityId}";
        }

        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker,
                                    StatusEntityCategory entityCategory, int entityId, string? entityType = null)
        {
            // A FloorStatusEntity is always built whatever entityCategory says, because the
            // category only shapes the key. If the tracker already holds the key, its existing
            // entity is cached here and is not subscribed again.
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId), (id) => {
                return statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), (a) => {
                    var el = new FloorStatusEntity(TenantId, entityId, entityType, this,
                                                                           _timeProvider, _featureCache);
                    statusTracker.Subscribe(el);
                    return el;
                });
            });
        }
    }
}
