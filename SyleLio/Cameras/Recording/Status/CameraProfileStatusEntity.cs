/*
 * Holds the live state of one recording profile under a camera: its schedule mode, whether motion
 * is detected, whether it is recording and when recording began. Each value is written as a string
 * under a fixed key through UpdateState and read back through a typed getter, so a property's
 * getter and setter must use the same key. The entity is built by its parent CameraStatusEntity,
 * which passes in itself, its tenant and its services. The StatusId ties the profile to that
 * camera.
 */
using System.Runtime.Serialization;
using Microsoft.AspNetCore.Http;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Cameras.Recording.Status
{
    /// <summary>
    /// Model Status of the Camera Profile
    /// </summary>
    public class CameraProfileStatusEntity : BaseStatusEntity
    {
        /// <summary>
        /// Realtime Camera Profile Status Category
        /// </summary>
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.CameraProfile;

        /// <summary>
        /// Status Identifier
        /// </summary>
        [DataMember]
        public override string StatusId { get; }
        
        /// <inheritdoc/>
        public CameraProfileStatusEntity(Guid tenantId, int entityId, string entityType, CameraStatusEntity parent, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
            : base(timeProvider, featureCache)
        {
            TenantId = tenantId;
            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            // StatusId is fixed once here and is built from the parent's EntityId, not this
            // entity's. Profile 3 of camera 12 gets "12::CameraProfile::3", so the same profile
            // number under two cameras yields two distinct ids.
            StatusId = $"{parent.EntityId}::CameraProfile::{entityId}";
        }

        /// <inheritdoc/>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string? entityType = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Mode of the Recording
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public RecordingScheduleMode? Mode
        {
            get => GetEnum<RecordingScheduleMode>("Mode");
            set => UpdateState("Mode", value.ToString());
        }
        
        /// <summary>
        /// Is Motion Detected?
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public bool? Motion
        {
            get => GetBool("Motion");
            set => UpdateState("Motion", value.ToString());
        }
        
        /// <summary>
        /// Is currently recording?
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public bool? Recording
        {
            get => GetBool("Recording");
            set => UpdateState("Recording", value.ToString());
        }

        /// <summary>
        /// On Which time is the recording started?
        /// </summary>
        [DataMember]
        [StatusAttribute]
        public DateTime? StartTime
        {
            get => GetDate("StartTime");
            // DateTime.ToString() writes the value in the current culture's default date and time
            // format, so the stored text depends on the culture the process runs under.
            set => UpdateState("StartTime", value.ToString());
        }
    }
}
