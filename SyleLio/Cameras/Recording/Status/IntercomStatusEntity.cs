/*
 * Tracks the live state of one intercom under a CameraIntegratorStatusEntity parent: its
 * connection, its call status and when the current call began. Values are stored as strings under
 * fixed keys through UpdateState and parsed back by typed getters. Child lookup follows the same
 * layered path as the camera, first the intercom's own map and then the shared status tracker.
 * CreateChildEntity here has no category case, so every request that reaches it throws.
 */
using System.Runtime.Serialization;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Cameras.Recording.Status
{
    /// <summary>
    /// Model Status of the Intercom
    /// </summary>
    public class IntercomStatusEntity : BaseStatusEntity
    {
        /// <summary>
        /// Realtime Intercom Status Category
        /// </summary>
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Intercom;

        /// <summary>
        /// Status Identifier
        /// </summary>
        [DataMember]
        public override string StatusId => $"Intercom::{EntityId}";

        /// <inheritdoc/>
        public IntercomStatusEntity(Guid tenantId, int entityId, string entityType, CameraIntegratorStatusEntity parent, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
            : base(timeProvider, featureCache)
        {
            TenantId = tenantId;
            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
        }

        /// <inheritdoc/>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string? entityType = default)
        {
            // The GetChildKey result keys both the intercom's map and the tracker, so an entity
            // returned by the tracker is cached locally under the same key.
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId), id =>
            {
                return statusTracker.GetOrAdd($"{GetChildKey(entityCategory, entityId)}", e =>
                {
                    var entity = CreateChildEntity(entityCategory, entityId, entityType);
                    statusTracker.Subscribe(entity);
                    return entity;
                });
            });
        }        
        
        /// <summary>
        /// Connection Status of the Intercom
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public IntercomConnectionStatus? Connection
        {
            get => GetEnum<IntercomConnectionStatus>("Connection");
            set => UpdateState("Connection", value.ToString());
        }

        /// <summary>
        /// Call Status of the Intercom
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public IntercomCallStatus? CallStatus
        {
            // Call status and call start time are separate keys, each set through its own
            // UpdateState call, so one can change without the other.
            get => GetEnum<IntercomCallStatus>("CallStatus");
            set => UpdateState("CallStatus", value.ToString());
        }

        /// <summary>
        /// On Which time did the current call started?
        /// </summary>
        [DataMember]
        [StatusAttribute(true)]
        public DateTime? CallStartTime
        {
            get => GetDate("CallStartTime");
            // The start time is written with DateTime.ToString(), in the current culture's default
            // format.
            set => UpdateState("CallStartTime", value.ToString());
        }

        private IStatusEntity CreateChildEntity(StatusEntityCategory entityCategory, int entityId, string? entityType)
        {
            switch(entityCategory)
            {
                default: throw new NotImplementedException($"Category {entityCategory} not implemented by IntercomStatus");
            }
        }
    }
}
