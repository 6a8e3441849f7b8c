/*
 * Tracks the status of one elevator under a panel. It copies the tenant id it is given and the
 * partition of its parent panel, and builds its status id from the panel's MAC address. Its
 * children are floor status entities, which it creates through a shared status tracker.
 */
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Runtime.Serialization;
using System;
using ProtectorNet.Controllers.Gen1.Status.Enums;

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
        /// The constructor reads PartitionId and MacAddress from parent, so parent must not be
        /// null.
        /// </summary>
        public ElevatorStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent, ITimeProvider timeProvider) : base(timeProvider)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;
            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;

            // With entityId 3, the id is the panel MAC followed by "::Elevator::3".
            StatusId = $"{parent.MacAddress}::Elevator::{entityId}";
        }
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            // Checks the local child cache first, then the tracker under the same key. A new
            // FloorStatusEntity is built and subscribed only inside the tracker's factory. The
            // child is a floor whatever entityCategory is passed; the category only forms part of
            // the key.
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId),
                id =>  statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), a =>
                {
                    var floor = new FloorStatusEntity(TenantId, entityId, entityType, this, _timeProvider);
                    statusTracker.Subscribe(floor);
                    return floor;
                }));

        }
    }
}
