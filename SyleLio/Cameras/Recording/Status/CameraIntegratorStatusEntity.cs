/*
 * Tracks one recording server's status: connection state, start time and connection time are
 * written as strings through UpdateState and read back by the base getters. Cameras and intercoms
 * hang below it as child entities that are also registered with the status tracker.
 */
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.Recording.Status;

[DataContract]
public class CameraIntegratorStatusEntity : BaseStatusEntity
{
    [DataMember]
    public override StatusEntityCategory Category => StatusEntityCategory.CameraIntegrator;

    [DataMember]
    public override string StatusId { get; }

    public CameraIntegratorStatusEntity(Guid tenantId, int recordingServerId, int partitionId, ITimeProvider timeProvider, IDeviceFeatureCache featureCache) : base(timeProvider, featureCache, null)
    {
        TenantId = tenantId;
        PartitionId = partitionId;
        EntityId = recordingServerId;
        EntityType = "CameraIntegrator";
        // For recordingServerId 12 this gives "CameraIntegrator::12".
        StatusId = $"CameraIntegrator::{EntityId.ToString()}";
    }

    [StatusAttribute(false)]
    [DataMember]
    [StatusWarning(ServerConnectionStatus.Offline)]
    public ServerConnectionStatus? Connection
    {
        get => GetEnum<ServerConnectionStatus>(nameof(Connection));
        // The enum name is stored, so Online is kept as "Online" and parsed back by GetEnum.
        set => UpdateState(nameof(Connection), value.ToString());
    }

    [StatusAttribute(false)]
    [DataMember]
    public DateTime? StartTime
    {
        get => GetDate(nameof(StartTime));
        set => UpdateState(nameof(StartTime), value.ToString());
    }

    [StatusAttribute(false)]
    [DataMember]
    public DateTime? ConnectionTime
    {
        get => GetDate(nameof(ConnectionTime));
        set => UpdateState(nameof(ConnectionTime), value.ToString());
    }

    public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
    {
        // The child is cached locally under GetChildKey. On a local miss the tracker is asked
        // under the same key, and the factory creates and subscribes a new entity only if the
        // tracker lacks it too.
        return _children.GetOrAdd(GetChildKey(entityCategory, entityId), (id) => statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), (e) =>
        {
            IStatusEntity child = CreateChildEntity(entityCategory, entityId, entityType);
            statusTracker.Subscribe(child);
            return child;
        }));
    }

    private IStatusEntity CreateChildEntity(StatusEntityCategory entityCategory, int entityId, string entityType)
    {
        // Children receive this entity as their parent. Categories other than Camera and
        // Intercom throw NotImplementedException.
        return entityCategory switch
        {
            StatusEntityCategory.Camera => new CameraStatusEntity(TenantId,entityId, entityType,this, _timeProvider, _featureCache),
            StatusEntityCategory.Intercom => new IntercomStatusEntity(TenantId,entityId, entityType, this, _timeProvider, _featureCache),
            _ => throw new NotImplementedException($"Category {entityCategory} not implemented by RecordingServerStatus")
        };
    }
}
