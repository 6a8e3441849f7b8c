/*
 * Holds the state of one recording server's live connection. Login checks the server row in the
 * tenant database against the decrypted secret, writes connection or failure fields, then fills
 * the session's server info and registers a status entity with the tracker. The constructor
 * creates one scope whose provider builds the Config, Stream and Calls services with this session
 * and later resolves the notification and linking services. CreateEvent turns state changes into
 * processed notifications and fires linked triggers chosen by notification type. Transfers,
 * per-admin config tokens and method callbacks live in concurrent dictionaries for the
 * connection's lifetime.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Server;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording.Services;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.Recording;

public class RecordingSession : IRecordingSession
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly PKICrypto _pkiCrypto;
    private readonly IStatusTracker _statusTracker;
    private readonly ITimeProvider _timeProvider;
    private readonly ILinkingDataManager _linkingDataManager;
    private readonly IDeviceFeatureCache _featureCache;
    private readonly IServiceProvider _serviceProvider;
    private readonly IServiceScope _serviceScope;

    /// <summary>
    /// Token ids are kept per admin username, and an entry is dropped once its list is empty.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<Guid>> _configTokens = new();
    private readonly ConcurrentDictionary<Guid, RecordingTransfer> _transfers = new();
    /// <summary>
    /// Keyed by method name, so the first callback registered for a name wins and later TryAdd
    /// calls return false.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<string, Task<object?>>> _serviceCallbacks = new();

    public Guid TenantId { get; set; }
    public string PublicKey { get; set; } = string.Empty;
    public IRecordingConnection Connection { get; private set; }
    public ConfigService Config { get; protected set; }
    public IStreamService Stream { get; protected set; }
    public ICallService Calls { get; protected set; }
    public Cameras.Recording.Status.CameraIntegratorStatusEntity Status { get; protected set; }
    public IReadOnlyDictionary<string, List<Guid>> ConfigTokens => _configTokens;

    // server info
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public int PartitionId { get; set; }
    public bool Authorized { get; set; }
    public string Name { get; set; }
    public string TimeZone { get; set; }

    public RecordingSession(IServiceScopeFactory serviceScopeFactory, PKICrypto pkiCrypto,
        IStatusTracker statusTracker, ITimeProvider timeProvider, ILinkingDataManager linkingDataManager,
        IRecordingConnection connection, IDeviceFeatureCache featureCache, Guid tenantId)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _pkiCrypto = pkiCrypto;
        _statusTracker = statusTracker;
        _timeProvider = timeProvider;
        _linkingDataManager = linkingDataManager;
        _featureCache = featureCache;
        Connection = connection;
        TenantId = tenantId;
        // This scope's provider is kept for the whole session and is not the per-call scope used
        // by GetDb.
        _serviceScope = serviceScopeFactory.CreateScope();
        _serviceProvider = _serviceScope.ServiceProvider;

        // ActivatorUtilities passes this session as the extra constructor argument and resolves
        // the other parameters from _serviceProvider.
        Config = ActivatorUtilities.CreateInstance<ConfigService>(_serviceProvider, this);
        Stream = ActivatorUtilities.CreateInstance<StreamService>(_serviceProvider, this);
        Calls = ActivatorUtilities.CreateInstance<CallService>(_serviceProvider, this);
    }

    public async Task<RecordingLoginResult> Login(RecordingServerVersion version, int cameraIntegratorId, string secret, string ipAddress)
    {
        // A second Login on an authorized session returns early without touching the database.
        if (Authorized) return RecordingLoginResult.AlreadyLoggedIn;

        using var db = await GetDb();
        if (db == null) return RecordingLoginResult.DatabaseFailure;

        // Soft-deleted servers are filtered out, so their id gives DatabaseFailure, the same as a
        // missing database. Partition is loaded because CustomerId is read from it.
        var server = await db.RecordingServers.Include(e => e.Partition)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == cameraIntegratorId);
        if (server == null) return RecordingLoginResult.DatabaseFailure;

        try
        {
            // The secret arrives encrypted. A decryption failure is recorded like a wrong secret
            // but returns a different result.
            secret = _pkiCrypto.Decrypt(secret);
        }
        catch (Exception)
        {
            server.LastConnectionIP = ipAddress;
            server.LastFailedLogin = DateTime.UtcNow;
            await db.SaveChangesAsync();
            // The session's Id, CustomerId and PartitionId are not set yet, so the callback fills
            // them from the server row. This event's value is not "ONLINE", so CreateEvent fires
            // the Offline trigger.
            await CreateEvent("RECORDING_SERVER_STATUS", "FAILED_LOGIN", e =>
            {
                e.CustomerId = server.Partition.CustomerId;
                e.PartitionId = server.PartitionId;
                e.Relationships[typeof(CameraIntegrator)] = cameraIntegratorId;
            });
            return RecordingLoginResult.SecretDecryptionFailure;
        }

        if (server.Secret != secret)
        {
            server.LastConnectionIP = ipAddress;
            server.LastFailedLogin = DateTime.UtcNow;
            await db.SaveChangesAsync();
            await CreateEvent("RECORDING_SERVER_STATUS", "FAILED_LOGIN", e =>
            {
                e.CustomerId = server.Partition.CustomerId;
                e.PartitionId = server.PartitionId;
                e.Relationships[typeof(CameraIntegrator)] = cameraIntegratorId;
            });

            return RecordingLoginResult.Unauthorized;
        }

        // A successful login clears LastFailedLogin and stores the server's software version.
        // Session fields are assigned only after the save.
        server.LastLogin = DateTime.UtcNow;
        server.LastConnection = DateTime.UtcNow;
        server.LastConnectionIP = ipAddress;
        server.LastFailedLogin = null;
        server.Version = version.SoftwareVersion;
        await db.SaveChangesAsync();
        Id = cameraIntegratorId;
        CustomerId = server.Partition.CustomerId;
        PartitionId = server.PartitionId;
        Authorized = true;
        PublicKey = server.PublicKey;
        Name = server.Name;
        TimeZone = server.TimeZone;

        // The tracker reuses an existing entity for the same tenant, category and id, so camera
        // children survive a reconnect. The factory runs only the first time.
        Status = (Cameras.Recording.Status.CameraIntegratorStatusEntity)_statusTracker.GetOrAdd(TenantId, StatusEntityCategory.CameraIntegrator, Id,
            id => new Cameras.Recording.Status.CameraIntegratorStatusEntity(TenantId, Id, server.PartitionId, _timeProvider, _featureCache));
        Status.ConnectionTime = DateTime.UtcNow;
        // Only API version 1 is accepted. A server reporting version 2, for example, gets
        // InvalidVersion, raises an event that fires the Offline trigger, and gets Incompatible
        // back.
        if (version.APIVersion != 1)
        {
            Status.Connection = ServerConnectionStatus.InvalidVersion;
            await CreateEvent("RECORDING_SERVER_STATUS", "INVALID_VERSION");
            return RecordingLoginResult.Incompatible;
        }

        Status.Connection = ServerConnectionStatus.Online;
        await CreateEvent("RECORDING_SERVER_STATUS", "ONLINE");

        return RecordingLoginResult.Success;
    }

    public void Close()
    {
        // Close raises the offline event only on authorized sessions. Each child's Connection state is set to the
        // upper-cased CameraConnectionStatus name, "OFFLINE".
        if (Authorized)
        {
            Status.Connection = ServerConnectionStatus.Offline;
            var offlineEvent = CreateEvent("RECORDING_SERVER_STATUS", "OFFLINE");
            foreach (var child in Status.Children) child.UpdateState(nameof(Status.Connection), CameraConnectionStatus.Offline.ToString().ToUpper());
            _ = offlineEvent.ContinueWith(_ => _serviceScope.Dispose());
            return;
        }
        _serviceScope.Dispose();
    }

    public bool TryAddTransfer(RecordingTransfer transfer) => _transfers.TryAdd(transfer.Id, transfer);

    public bool TryGetTransfer(Guid transferId, out RecordingTransfer transfer) =>
        _transfers.TryGetValue(transferId, out transfer);

    public bool TryRemoveTransfer(Guid transferId) => _transfers.TryRemove(transferId, out _);

    public bool TryRegisterCallback(string method, Func<string, Task<object?>> callback) =>
        _serviceCallbacks.TryAdd(method, callback);

    /// <summary>
    /// Each call opens a new scope and asks the tenant locator for TenantId's database. Login maps
    /// a null result to DatabaseFailure.
    /// </summary>
    private async Task<MainDatabaseContext?> GetDb()
    {
        var serviceProvider = _serviceScopeFactory.CreateScope();
        var tenantDbLocator = serviceProvider.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        return await tenantDbLocator.LocateDatabase(TenantId);
    }

    public void AddConfigToken(string adminUsername, Guid tokenId)
    {
        // The same token added twice appears twice in the list, and RemoveConfigToken removes one
        // copy per call.
        lock (_configTokens)
        {
            var tokens = _configTokens.GetOrAdd(adminUsername, new List<Guid>());
            tokens.Add(tokenId);
        }
    }

    public void RemoveConfigToken(string adminUsername, Guid tokenId)
    {
        lock (_configTokens)
        {
            if (!_configTokens.TryGetValue(adminUsername, out var tokens)) return;
            if (tokens.Contains(tokenId)) tokens.Remove(tokenId);
            // Empty lists are removed so that ConfigTokens lists only admins who still hold tokens.
            if (tokens.Count == 0) _configTokens.TryRemove(adminUsername, out var _);
        }
    }

    #region Request Methods
    public void OnResponse(Guid requestId, string response)
    {
        Connection.OnResponse(requestId, response);
    }

    /// <summary>
    /// An unknown method name returns null instead of throwing.
    /// </summary>
    public async Task<object?> OnInvoke(string method, string args)
    {
        if (_serviceCallbacks.TryGetValue(method, out var callback))
        {
            return await callback.Invoke(args);
        }

        return null;
    }
    #endregion Request Methods
    #region Notification
    /// <summary>
    /// The context starts from the session's customer, partition and integrator Id plus the current
    /// UTC and local time. The optional func can override or add relationships before the related
    /// camera is resolved.
    /// </summary>
    public async Task<IProcessableNotification> CreateEvent(string stateId, string stateVal, Action<CreateNotificationContext>? func = null)
        {
            var ctx = new CreateNotificationContext(CustomerId, PartitionId, DateTime.UtcNow, DateTime.Now, stateId)
                .WithStateVal(stateVal)
                .AddCameraIntegrator(Id);

            func?.Invoke(ctx);

            var notificationProcessor = _serviceProvider.GetRequiredService<INotificationProcessor>();
            var relatedCameraId = ctx.GetRelatedCameraId();
            Camera? relatedCamera = null;
            // When the context names a camera, its integrator's time zone gives a local timestamp
            // formatted to milliseconds with no offset. An unknown camera throws ArgumentException
            // before anything is processed.
            if (relatedCameraId != null)
            {
                relatedCamera = await _linkingDataManager.FindCamera(TenantId, relatedCameraId.Value, true);
                if (relatedCamera != null)
                {
                    TimeZoneInfo tzi = ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(relatedCamera.CameraIntegrator.TimeZone);
                    DateTime localTime = TimeZoneInfo.ConvertTime(ctx.UtcTime, TimeZoneInfo.Utc, tzi);
                    ctx.AddCameraForCamera(relatedCamera, localTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
                }
                else
                    throw new ArgumentException("Camera not found", "cameraId");
            }

            var notification = ctx.Finalize();
            await notificationProcessor.Process(TenantId, notification);

            var linkingManager = _serviceProvider.GetRequiredService<ILinkingManager>();

            // Notification types other than these three are processed but fire no trigger.
            switch (notification.NotificationType)
            {
                case "RECORDING_SERVER_STATUS":
                    // Only the value "ONLINE" fires Online. FAILED_LOGIN, INVALID_VERSION and
                    // OFFLINE all fire Offline.
                    await linkingManager.TriggerCameraIntegrator(this, notification.NotificationValue == "ONLINE" ? CameraIntegratorTriggers.Online : CameraIntegratorTriggers.Offline, notification);
                    break;

                case "CAMERA_STATUS":
                    {
                        // IDLE, ONLINE and RECORDING count as online, and every other value fires
                        // Offline.
                        var cameraOnline = notification.NotificationValue is "IDLE" or "ONLINE" or "RECORDING";
                        await linkingManager.TriggerCamera(this, relatedCamera, cameraOnline ? CameraTriggers.Online : CameraTriggers.Offline, notification);
                        break;
                    }

                case "CAMERA_MOTION_STATUS":
                    {
                        // Any value starting with "ON" fires motion start, and everything else
                        // fires motion stop.
                        await linkingManager.TriggerCamera(this, relatedCamera, notification.NotificationValue.StartsWith("ON") ? CameraTriggers.MotionOn : CameraTriggers.MotionOff, notification);
                        break;
                    }
            }

            return notification;
        }
        #endregion
}
