/*
 * Exposes a SignalR hub through which a signed-in connection joins tenant-scoped groups and drives
 * status, alarm keypad, card reader and video services. Most hub methods first resolve the
 * caller's connection or session through the base class. When either is missing, they return a
 * neutral value such as Guid.Empty, an empty string, false or an error name instead of throwing.
 * Group names all start with "tenant::{TenantId}::", so groups of different tenants never share a
 * name. Video and intercom calls look up a recording-server reservation for the caller's tenant
 * and forward WebRTC signalling to it. OnDisconnectedAsync releases the peers and raw card
 * subscription these calls set up.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.RealTime;

public class NotificationHub : HCHubBase
{
    /// <summary>
    /// Holds the per-connection status subscriptions that are created, renewed and removed through
    /// the Guid returned to the client.
    /// </summary>
    private readonly IRealtimeStatusSubscriber _realtimeStatusSubscriber;
    private readonly IAlarmFactory _alarmFactory;
    private readonly ITenantDatabaseLocator _dbLocator;
    /// <summary>
    /// Maps a tenant and recording server id to a reservation, whose Stream and Connection objects
    /// carry all camera and intercom traffic below.
    /// </summary>
    private readonly IRecordingSessionStore _recordingSessionStore;
    /// <summary>
    /// Its flags gate the video methods (CamerasEnabled) and the intercom methods (CallStation);
    /// with a flag off, those methods do nothing.
    /// </summary>
    private readonly IVendorFeatures _vendorFeatures;
    private readonly ILicenseDirector _licenseDirector;
    /// <summary>
    /// Keyed by connection id, so one Unsubscribe call removes a connection's raw card subscription
    /// without naming the reader.
    /// </summary>
    private readonly IRawCardDataSubscription _rawCardDataSubscription;

    public NotificationHub(IRealtimeSessionStore sessionStore,
        IHttpContextAccessor httpContextAccessor,
        IRealtimeStatusSubscriber realtimeStatusSubscriber,
        IPrivilegeCache privilegeCache,
        IAlarmFactory alarmFactory,
        ITenantDatabaseLocator dbLocator,
        IRecordingSessionStore recordingService,
        IVendorFeatures vendorFeatures,
        ILicenseDirector licenseDirector,
        IRawCardDataSubscription rawCardDataSubscription) : base(sessionStore, httpContextAccessor, privilegeCache)
    {
        _realtimeStatusSubscriber = realtimeStatusSubscriber;
        _alarmFactory = alarmFactory;
        _dbLocator = dbLocator;
        // The recordingService parameter is stored as the session store that every reservation
        // lookup uses.
        _recordingSessionStore = recordingService;
        _vendorFeatures = vendorFeatures;
        _licenseDirector = licenseDirector;
        _rawCardDataSubscription = rawCardDataSubscription;
    }
    
    public override async Task OnConnectedAsync()
    {
        // The base handler runs first, and the session is read only after it completes; a
        // connection without a session joins no groups and is not recorded.
        await base.OnConnectedAsync();
        var session = GetSession();
        if (session is null)
            return;

        // For TenantId 7 and AdministratorId 12, this joins "tenant::7::All" and
        // "tenant::7::direct::administrator::12".
        var tenantPrefix = $"tenant::{session.TenantId}::";
        await Groups.AddToGroupAsync(Context.ConnectionId, $"{tenantPrefix}All");
        await Groups.AddToGroupAsync(Context.ConnectionId, $"{tenantPrefix}direct::administrator::{session.AdministratorId}");
        // Registers the connection id under the session so GetConnection can find it in later
        // calls and OnDisconnectedAsync can remove it.
        _sessionStore.TryAddConnection(session, Context.ConnectionId);
    }
    
    public async Task Init(string context, int? partitionId)
    {
        var session = GetSession();
        if (session is null)
            return;
        
        var connection = GetConnection();
        if (connection is null)
            return;
        
        var tenantPrefix = $"tenant::{session.TenantId}::";
        
        // System administrators join either one requested partition group or the whole customer
        // group, without checking their partition list.
        if (session.IsSysAdmin)
        {
            if (partitionId.HasValue)
                await Groups.AddToGroupAsync(Context.ConnectionId, $"{tenantPrefix}partition::{partitionId}");
            else
                await Groups.AddToGroupAsync(Context.ConnectionId, $"{tenantPrefix}customer::{session.CustomerId}");
        }
        else
        {
            // Other users join only partitions from their own list. For partitions [1, 3, 5], a
            // partitionId of 3 joins only "partition::3", no partitionId joins all three, and 9
            // joins none.
            var partitions = await session.GetPartitions();
            foreach (var part in partitions)
            {
                if (!partitionId.HasValue || partitionId.Value == part)
                    await Groups.AddToGroupAsync(Context.ConnectionId, $"{tenantPrefix}partition::{part}");
            }
        }
        
        // Runs even when the loop joined no group, so the connection still records the requested
        // context and partition.
        connection.Init(context, partitionId);
    }

    public async Task<Guid> SubscribeToStatus(List<string> macAddresses)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;

        // Passing true is the only difference from the other subscribe calls; each returns the
        // subscription id the client later passes to RenewStatus or UnsubscribeStatus.
        return await _realtimeStatusSubscriber.SubscribeToPanelsAsync(connection, macAddresses, true);
    }

    public async Task<Guid> SubscribeToStatusIds(List<string> statusIds)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;

        return await _realtimeStatusSubscriber.SubscribeToStatusIdsAsync(connection, statusIds);
    }

    public async Task<Guid> SubscribeToDevices(StatusEntityCategory category, List<int> ids)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;

        return await _realtimeStatusSubscriber.SubscribeToDevicesAsync(connection, category, ids);
    }

    public async Task<Guid> SubscribeToPartitions(StatusEntityCategory category, List<int> partitionIds)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;

        return await _realtimeStatusSubscriber.SubscribeToPartitionsAsync(connection, category, partitionIds);
    }

    public async Task<Guid> SubscribeToTenant(List<StatusEntityCategory> categories)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;

        return await _realtimeStatusSubscriber.SubscribeToTenantAsync(connection, categories);
    }

    public async Task<Guid> RenewStatus(Guid id)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;

        // Renew is synchronous, and the id is echoed back unchanged; Guid.Empty signals that the
        // connection was not found.
        _realtimeStatusSubscriber.Renew(connection, id);

        return id;
    }

    public async Task<Guid> UnsubscribeStatus(Guid id)
    {
        var connection = GetConnection();
        if (connection is null)
            return Guid.Empty;
        
        await _realtimeStatusSubscriber.UnsubscribeAsync(connection, id);

        return id;
    }

    /// <summary>
    /// Returns a VirtualKeypadStatus name as a string. Every access failure maps to ServerError, so
    /// the client cannot tell a missing panel from a missing permission.
    /// </summary>
    public async Task<string> SubscribeToVirtualKeypad(int alarmPanelId)
    {
        var connection = GetConnection();
        if (connection is null)
            return VirtualKeypadStatus.ServerError.ToString();
        
        var session = GetSession();
        // Only system administrators who also hold FullControlAlarmPanel get past these two
        // checks.
        if (session == null || session.IsSysAdmin == false)
            return VirtualKeypadStatus.ServerError.ToString();
        
        if (!session.HasPermission(Permissions.Perform_VirtualKeypad_Action))
            return VirtualKeypadStatus.ServerError.ToString();
        
        using var db = await _dbLocator.LocateDatabase(session.TenantId);
        // The panel must not be soft-deleted and must pass the permission filter on its site's
        // partition and id. Include loads its AlarmServer, so the panel handed to CanUseKeypad
        // carries it.
        var panel = await db.AlarmPanels
            .FilterSoftDeleted()
            .Include(e => e.AlarmServer)
            .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Perform_VirtualKeypad_Action)
            .Where(e => e.Id == alarmPanelId)
            .FirstOrDefaultAsync();

        if (panel == null)
            return VirtualKeypadStatus.ServerError.ToString();

        // The command implementation depends on the panel type, and it decides whether a keypad is
        // offered at all; if not, the caller gets NotSupported rather than ServerError.
        var command = _alarmFactory.GetIxroViamand(panel.Type);
        if (!await command.CanUseKeypad(panel))
            return VirtualKeypadStatus.NotSupported.ToString();
        
        var tenantPrefix = $"tenant::{connection.Session.TenantId}::";
        // Joining "tenant::{TenantId}::virtualKeypad::{alarmPanelId}" is the whole subscription;
        // no other state is kept for it.
        await Groups.AddToGroupAsync(Context.ConnectionId, $"{tenantPrefix}virtualKeypad::{alarmPanelId}");
        return VirtualKeypadStatus.Success.ToString();
    }

    /// <summary>
    /// Repeats the rights and panel checks of SubscribeToVirtualKeypad; a keypad that cannot be
    /// used at the moment does not keep the connection in its group.
    /// </summary>
    public async Task<string> UnsubscribeVirtualKeypad(int alarmPanelId)
    {
        var connection = GetConnection();
        if (connection is null)
            return VirtualKeypadStatus.ServerError.ToString();
        
        var session = GetSession();
        if (session is null || session.IsSysAdmin == false)
            return VirtualKeypadStatus.ServerError.ToString();
        
        if (!session.HasPermission(Permissions.Perform_VirtualKeypad_Action))
            return VirtualKeypadStatus.ServerError.ToString();
        
        using var db = await _dbLocator.LocateDatabase(session.TenantId);
        var panel = await db.AlarmPanels
            .FilterSoftDeleted()
            .Include(e => e.AlarmServer)
            .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Perform_VirtualKeypad_Action)
            .Where(e => e.Id == alarmPanelId)
            .FirstOrDefaultAsync();

        if (panel == null)
            return VirtualKeypadStatus.ServerError.ToString();
        
        var tenantPrefix = $"tenant::{connection.Session.TenantId}::";
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, $"{tenantPrefix}virtualKeypad::{alarmPanelId}");
        return VirtualKeypadStatus.Success.ToString();
    }
    
    public async Task AddLiveStream(int recordingServerId, Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, string offer)
    {
        // With CamerasEnabled off, the call returns without any reply to the caller.
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras))
        {
            var connection = GetConnection();
            if (connection is null)
            {
                // This is the only video method that sends StreamError on a missing connection or
                // reservation; the caller receives KickedOut or NoReservationFound with its
                // session and camera ids.
                await Clients.Caller.SendAsync("StreamError", sessionId, cameraId, StreamErrorType.KickedOut.ToString());
                return;
            }
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
            {
                await Clients.Caller.SendAsync("StreamError", sessionId, cameraId, StreamErrorType.NoReservationFound.ToString());
                return;
            }
            
            // Any result other than NoError is forwarded to the caller as a StreamError message
            // carrying the error's name.
            var error = await reservation.Stream.StartLiveStreamAsync(GetSession(), connection, sessionId, cameraId, profileId, protocol, offer);
            if (error != StreamErrorType.NoError)
            {
                await Clients.Caller.SendAsync("StreamError", sessionId, cameraId, error.ToString());                
            }
        }
    }
    
    /// <summary>
    /// motionRegions defaults to an empty string and is handed to StartPlaybackStreamAsync
    /// unchanged.
    /// </summary>
    public async Task AddPlaybackStream(int recordingServerId, Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, DateTime dateTime, string offer, string motionRegions = "")
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras))
        {
            var connection = GetConnection();
            // Unlike AddLiveStream, a missing connection or reservation ends the call here without
            // a StreamError message.
            if (connection is null)
                return;
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
                return;

            var error = await reservation.Stream.StartPlaybackStreamAsync(GetSession(), connection, sessionId, cameraId, profileId, protocol, dateTime, offer, motionRegions);
            if (error != StreamErrorType.NoError)
            {
                await Clients.Caller.SendAsync("StreamError", sessionId, cameraId, error.ToString());                
            }
        }
    }

    /// <summary>
    /// Returns the string produced by AnswerCallAsync. The empty string stands for a disabled
    /// CallStation flag, a missing connection or a missing reservation.
    /// </summary>
    public async Task<string> AnswerCall(int recordingServerId, Guid callId, string offer)
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Intercom))
        {
            var connection = GetConnection();
            if (connection is null)
                return "";
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
                return "";

            // The call is directed to the caller's own administrator id as an Administrator
            // destination, tagged with the reservation's id.
            return await reservation.Stream.AnswerCallAsync(GetSession(), connection, reservation.Id, callId, CallDestinationType.Administrator,
                GetSession().AdministratorId, offer);
        }

        return "";
    }

    public async Task ChangePlaybackSpeed(int recordingServerId, Guid sessionId, int cameraId, int speed)
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras))
        {
            var connection = GetConnection();
            if (connection is null)
                return;
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
                return;

            await reservation.Stream.ChangePlaybackSpeedAsync(GetSession(), sessionId, cameraId, speed);
        }
    }

    public async Task ClosePeerConnection(int recordingServerId, Guid sessionId)
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras))
        {
            var connection = GetConnection();
            if (connection is null)
                return;
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
                return;

            // Closes the peer through the reservation's Connection rather than its Stream, using
            // only the session id.
            await reservation.Connection.ClosePeerConnection(sessionId);
        }
    }

    public override async Task OnDisconnectedAsync(Exception? ex)
    {
        await base.OnDisconnectedAsync(ex);
        
        var session = GetSession();
        if (session is null)
            return;
        
        var connection = GetConnection();
        if (connection is not null)
        {
            // Closes every WebRTC peer the connection recorded. A peer whose recording server has
            // no reservation for this tenant is skipped instead of stopping the loop.
            foreach (var peer in connection.WebRTCPeers)
            {
                if (!_recordingSessionStore.TryGetSession(session.TenantId, peer.RecordingServerId, out var reservation))
                    continue;
                
                await reservation.Connection.ClosePeerConnection(peer.SessionId);
            }

            // Removes the raw card subscription for this connection, so reads stop once the socket
            // is gone.
            await _rawCardDataSubscription.Unsubscribe(connection.ConnectionId);
        }
        
        // Runs last, after peer and card cleanup, and also when GetConnection returned null.
        _sessionStore.TryRemoveConnection(session, Context.ConnectionId);
    }

    public async Task<string> PreviewCall(int recordingServerId, Guid callId, string offer)
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Intercom))
        {
            var connection = GetConnection();
            if (connection is null)
                return "";
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
                return "";

            // Mirrors AnswerCall but calls PreviewCallAsync, with the same empty-string result on
            // any early exit.
            return await reservation.Stream.PreviewCallAsync(GetSession(), connection, reservation.Id,
                callId, CallDestinationType.Administrator,
                GetSession().AdministratorId,
                offer);
        }

        return "";
    }
    
    public async Task<bool> SubscribeToRawCardReads(int readerId)
    {
        var connection = GetConnection();
        if (connection is null)
            return false;
        
        var session = GetSession();
        if (session is null)
            return false;

        using var db = await _dbLocator.LocateDatabase(session.TenantId);
        // The reader must be found in one of two queries. One covers door readers whose caller
        // holds ViewDoorPanel. The other covers elevator readers whose caller holds
        // ViewElevatorPanel. In both, the parent panel must be of the matching type and its
        // DeletedOn must still equal default.
        var reader = await db.Readers.FilterSoftDeleted().FilterDoorReaderByPermission(session, Permissions.View_Doors)
            .Where(e => e.ParentPanel is DoorPanel && e.ParentPanel.DeletedOn == default && e.Id == readerId)
            .Union(db.Readers.FilterSoftDeleted().FilterElevatorReaderByPermission(session, Permissions.View_Elevators)
                .Where(e => e.ParentPanel is ElevatorPanel && e.ParentPanel.DeletedOn == default && e.Id == readerId))
            .FirstOrDefaultAsync();

        // A reader that is missing, deleted or outside the caller's permissions gives false, with
        // no further detail.
        if (reader is null)
            return false;
        
         // Subscribes using the reader's parent panel id read from the database, not a value from
         // the client.
         await _rawCardDataSubscription.Subscribe(session.TenantId, connection.ConnectionId, reader.ParentPanelId, reader.Id);
         return true;
    }

    public async Task<bool> UnsubscribeToRawCardReads()
    {
        var connection = GetConnection();
        if (connection is null)
            return false;
        
        var session = GetSession();
        if (session is null)
            return false;
        
        // Needs only the connection id, so it returns true whether or not a subscription existed.
        await _rawCardDataSubscription.Unsubscribe(connection.ConnectionId);
        return true;
    }

    public async Task WebRTCICECandidate(int recordingServerId, Guid sessionId, string candidate)
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras))
        {
            var connection = GetConnection();
            if (connection is null)
                return;
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
                return;

            // Hands the candidate string to the reservation's stream for the given session.
            // Nothing is sent back to the caller on success or failure.
            await reservation.Stream.SendICECandidateAsync(GetSession(), sessionId, candidate);
        }
    }

    public async Task WebRTCOffer(int recordingServerId, Guid sessionId, string offer)
    {
        if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Cameras))
        {
            var connection = GetConnection();
            if (connection is null)
                return;
            
            if (!_recordingSessionStore.TryGetSession(connection.Session.TenantId, recordingServerId, out var reservation))
            {
                return;
            }

            // Forwards a renegotiation offer for an existing session. Like the ICE relay, it
            // silently does nothing when the flag, connection or reservation is missing.
            await reservation.Stream.SendWebRTCOfferAsync(GetSession(), sessionId, offer);
        }
    }
}
