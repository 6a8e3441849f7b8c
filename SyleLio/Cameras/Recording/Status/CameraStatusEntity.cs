/*
 * Tracks the live state of one camera, its connection status and viewer count, and owns the
 * recording-profile entities beneath it. A profile is reached through GetOrAddChild, which
 * consults the camera's own child map first and then the shared status tracker under the same key.
 * Only inside the tracker's factory does it build a CameraProfileStatusEntity and subscribe it.
 * The camera sits under a CameraIntegratorStatusEntity parent and, unlike its profiles, computes
 * its StatusId from EntityId on every read.
 */
using System.Runtime.Serialization;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Cameras.Recording.Status
{
    /// <summary>
    /// Model Status of the Camera
    /// </summary>
    public class CameraStatusEntity : BaseStatusEntity
    {
        /// <summary>
        /// Realtime Camera Status Category
        /// </summary>
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Camera;

        /// <summary>
        /// Status Identifier
        /// </summary>
        [DataMember]
        public override string StatusId => $"Camera::{EntityId}";

        /// <inheritdoc/>
        public CameraStatusEntity(Guid tenantId, int entityId, string entityType, CameraIntegratorStatusEntity parent, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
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
            // Both lookups use the same GetChildKey string, so the local map and the tracker stay
            // keyed alike, and the camera caches whatever entity the tracker returns.
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId), id =>
            {
                return statusTracker.GetOrAdd($"{GetChildKey(entityCategory, entityId)}", e =>
                {
                    var entity = CreateChildEntity(entityCategory, entityId, entityType);
                    // Subscribing inside the tracker's factory ties the subscription to creation,
                    // so a newly built profile is subscribed before it is handed back to either
                    // cache.
                    statusTracker.Subscribe(entity);
                    return entity;
                });
            });
        }

        /// <summary>
        /// Connection Status of the Camera
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public CameraConnectionStatus? Connection
        {
            get => GetEnum<CameraConnectionStatus>("Connection");
            set => UpdateState("Connection", value.ToString());
        }

        /// <summary>
        /// Number of Viewers
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public int? Viewers
        {
            get => GetInt("Viewers");
            set => UpdateState("Viewers", value.ToString());
        }

        private IStatusEntity CreateChildEntity(StatusEntityCategory entityCategory, int entityId, string? entityType)
        {
            switch(entityCategory)
            {
                case StatusEntityCategory.CameraProfile:
                    // The profile receives this camera as its parent. The ! only silences the
                    // nullable warning, so an omitted entityType reaches the profile as null.
                    return new CameraProfileStatusEntity(TenantId, entityId, entityType!, this, _timeProvider, _featureCache);

                default: throw new NotImplementedException($"Category {entityCategory} not implemented by PanelStatus");
            }
        }
    }
}
