/*
 * Holds the tracked status of one alarm server for one tenant. Its status id is built from the
 * server id. The connection state, start time and connection time are read and written as text
 * state through the base class. Child panel entities are created on demand inside the status
 * tracker's GetOrAdd, so an entity the tracker already holds is reused and kept in this entity's
 * own child cache as well.
 */
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Alarm.RENBELIX;

[DataContract]
public class AlarmServerStatusEntity : BaseStatusEntity
{
    /// <summary>
    /// The category is fixed. RENBELIXSession.Login asks the tracker for the RENBELIXServer category with the
    /// server id and casts the result to this type.
    /// </summary>
    [DataMember]
    public override StatusEntityCategory Category => StatusEntityCategory.AlarmServer;

    [DataMember]
    public override string StatusId { get; }

    /// <summary>
    /// The recordingServerId argument receives the alarm server id from the session's login. It
    /// becomes EntityId and the suffix of StatusId, so id 42 gives "AlarmServer::42".
    /// </summary>
    public AlarmServerStatusEntity(
        Guid tenantId, 
        int recordingServerId, 
        ITimeProvider timeProvider, 
        IDeviceFeatureCache featureCache) : base(timeProvider, featureCache, null)
    {
        TenantId = tenantId;
        EntityId = recordingServerId;
        EntityType = "AlarmServer";
        StatusId = "AlarmServer::" + EntityId;
        // A new entity starts as Disconnected, so it shows the warning state until a successful
        // login sets Connected.
        Connection = ServerConnectionStatus.Offline;
    }

    [Status]
    [DataMember]
    [StatusWarning(ServerConnectionStatus.Offline)]
    public ServerConnectionStatus? Connection
    {
        get
        {
            return GetEnum<ServerConnectionStatus>(nameof(Connection));
        }
        set
        {
            // ToString on a null nullable enum gives an empty string, so assigning null stores an
            // empty value.
            UpdateState(nameof (Connection), value.ToString());
        }
    }

    [Status]
    [DataMember]
    public DateTime? StartTime
    {
        get
        {
            return GetDate(nameof(StartTime));
        }
        set
        {
            // The date is stored as text in the current culture's ToString format.
            UpdateState(nameof(StartTime), value.ToString());
        }
    }

    [Status]
    [DataMember]
    public DateTime? ConnectionTime
    {
        get
        {
            return GetDate(nameof(ConnectionTime));
        }
        set
        {
            UpdateState(nameof(ConnectionTime), value.ToString());
        }
    }

    /// <summary>
    /// The local _children cache is checked first. On a miss, the tracker is asked with the same
    /// child key, and its factory builds a new entity and subscribes the tracker to it. Both caches
    /// then hold the same instance.
    /// </summary>
    public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
    {
        return _children.GetOrAdd(GetChildKey(entityCategory, entityId), id =>
        {
            return statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), a =>
            {
                var entity = CreateChildEntity(entityCategory, entityId, entityType);
                statusTracker.Subscribe(entity);
                return entity;
            });
        });
    }

    private IStatusEntity CreateChildEntity(StatusEntityCategory entityCategory, int entityId, string entityType)
    {
        switch (entityCategory)
        {
            case StatusEntityCategory.AlarmPanel:
                // A panel inherits this server's TenantId and PartitionId. The two text arguments
                // are fixed, so the entityType the caller passes is not used.
                return new AlarmPanelStatusEntity(TenantId, entityId, PartitionId, "", "RENBELIX", _timeProvider, _featureCache);
        }
        // Any category other than RENBELIXPanel throws, so callers may request only panel children.
        throw new NotImplementedException($"Category {entityCategory} not implemented by RecordingServerStatus");
    }
}
