/*
 * Accepts processed notifications into an in-memory dataflow queue and drains them one at a time
 * on a background loop that Init starts. For each message, ProcessItem opens the tenant database
 * and resolves the cameras linked to the notification's door, elevator or camera, or else its
 * intercom. It then reads buffer, stream, offset and retention settings from the "_system"
 * metadata options. Depending on the metadata flags, it moves cameras to presets, triggers
 * recordings and starts snapshot fetches. GetSnapshot and GetIntercomSnapshot decode each image,
 * enforce the tenant quota, store it with a CameraSnapshot row, hand it to analytics and signal
 * SignalR groups, and the combined results complete the message's OnSnapshot source.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db.VMS;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.RealTime;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Common;
using ProtectorNet.Storage.Snapshots;
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Cameras.Analytics;
using System.Globalization;

namespace ProtectorNet.Notifications.Sinks.Camera
{
    /// <summary>
    /// Sink of type "camera" whose single consumer loop handles queued items in arrival order and
    /// never two items at once. Snapshot tasks started for one item may still be running after the
    /// next item begins.
    /// </summary>
    public class NCECameraSink : INotificationSink
    {
        /// <summary>
        /// Holds messages between Execute and ConsumeAsync; its Count is what QueueDepth reports.
        /// </summary>
        private readonly BufferBlock<ProcessedNotification> _buffer;
        private readonly ILogger<NCECameraSink> _logger;
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly ICameraActionFactory _cameraActionFactory;
        private readonly IRecordingSessionStore _recordingSessionStore;
        private readonly ISnapshotStorage _snapshotStorage;
        private readonly SnapshotSpaceManager _snapshotSpaceManager;
        private readonly IHubContext<NotificationHub> _hub;
        private readonly SnapshotProcessor _snapshotProcessor;

        public NCECameraSink(
            ILogger<NCECameraSink> logger,

            ITenantDatabaseLocator tenantDatabaseLocator,
            ICameraActionFactory cameraActionFactory,
            ISnapshotStorage snapshotStorage,
            SnapshotSpaceManager snapshotSpaceManager,
            IHubContext<NotificationHub> hub,
            SnapshotProcessor snapshotProcesor,
            IRecordingSessionStore recordingSessionStore)
        {
            // Created with default options, so it has no capacity limit and Post never waits for
            // the consumer.
            _buffer = new BufferBlock<ProcessedNotification>();
            _logger = logger;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _cameraActionFactory = cameraActionFactory;
            _snapshotStorage = snapshotStorage;
            _snapshotSpaceManager = snapshotSpaceManager;
            _hub = hub;
            _snapshotProcessor = snapshotProcesor;
            _recordingSessionStore = recordingSessionStore;
        }

        public string SinkType => "camera";

        public bool Disabled { get; private set; }

        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Counts only messages still waiting; the one being processed has already been received
        /// out of the block.
        /// </summary>
        public int QueueDepth => _buffer.Count;
        public int Priority => 2;


        /// <summary>
        /// Starts the consumer loop without awaiting it, so the loop runs in the background from
        /// then on; a second call throws while the sink is still initialized.
        /// </summary>
        public Task Init()
        {
            if (IsInitialized)
                throw new Exception("Web Push sink already initialized");

            // The loop task is held only in this local and is never awaited, so its errors appear
            // only through the loop's own logging.
            var bufferTask = ConsumeAsync(_buffer);

            IsInitialized = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Setting Disabled makes Execute drop new messages and changes the consumer loop so that
        /// it continues only while OutputAvailableAsync reports data.
        /// </summary>
        public Task Shutdown(bool finishWork)
        {
            IsInitialized = false;
            Disabled = true;

            return Task.CompletedTask;
        }

        public async Task Execute(ProcessedNotification wrapper)
        {
            // Messages that arrive while the sink is disabled, and null wrappers, are dropped
            // without logging.
            if (Disabled || wrapper == null)
                return;

            // The completion source is created before queuing so that anything holding the wrapper
            // can await OnSnapshot. ProcessItem sets its result once every snapshot task started
            // for the message has finished, or empty when none starts.
            if (wrapper.Notification.Metadata.Contains("snapshot"))
            {
                wrapper.OnSnapshot = new TaskCompletionSource<List<SnapshotResult>>();
            }

            _buffer.Post(wrapper);
            _logger.LogDebug("Enqueue Camera event {0} {1} {2}",
                wrapper.Notification.OccuredOnLocal,
                wrapper.Notification.NotificationType,
                wrapper.Notification.NotificationValue);
        }

        /// <summary>
        /// Returns false only when neither a camera association nor an intercom resolves. Every
        /// other path, including errors caught here, returns true.
        /// </summary>
        private async Task<bool> ProcessItem(ProcessedNotification msg)
        {
            try
            {
                // The as-cast yields null for notifications that are not StoredNotification, so no
                // branch below matches and the method returns false.
                StoredNotification storedNotification = msg.Notification as StoredNotification;

                // This context is disposed when the using block ends, while snapshot tasks may
                // still be running. For that reason GetSnapshot and GetIntercomSnapshot each
                // locate their own context.
                using (var db = await _tenantDatabaseLocator.LocateDatabase(msg.TenantId))
                {
                    _logger.LogDebug("Start process Camera event {0} {1} {2}",
                        msg.Notification.OccuredOnLocal,
                        msg.Notification.NotificationType,
                        msg.Notification.NotificationValue);

                    var associations = new List<CameraAssociation>();
                    Intercom? intercom = null;
                    // Default reference time for snapshots; a stored camera association replaces
                    // it with its own recorded time.
                    var cameraAssociationTime = msg.Notification.OccuredOnLocal;

                    if (storedNotification != null && storedNotification.CameraNotificationAssociation != null)
                    {
                        // The stored text must match the pattern exactly, including three
                        // millisecond digits. Any other form throws, and the outer catch logs it
                        // and ends the item.
                        cameraAssociationTime = DateTime.ParseExact(
                            storedNotification.CameraNotificationAssociation.CameraAssociationTime,
                            "yyyy-MM-ddTHH:mm:ss.fff",
                            CultureInfo.InvariantCulture);

                        if (storedNotification.DoorNotification != null)
                        {
                            // Camera and CameraIntegrator are loaded eagerly because the loop
                            // below reads the integrator type, CameraIntegratorId and Name. A door
                            // matches associations that name it either as DoorId or as
                            // MonitoredDoorId.
                            associations = await db.CameraAssociations
                                .Include(e => e.Camera)
                                .ThenInclude(e => e.CameraIntegrator)
                                .Where(e =>
                                    e.DoorId == storedNotification!.DoorNotification!.DoorId ||
                                    e.MonitoredDoorId == storedNotification!.DoorNotification!.DoorId)
                                .ToListAsync();
                        }
                        else if (storedNotification.ElevatorNotification != null)
                        {
                            associations = await db.CameraAssociations
                                .Include(e => e.Camera)
                                .ThenInclude(e => e.CameraIntegrator)
                                .Where(e =>
                                    e.ElevatorId == storedNotification!.ElevatorNotification!.ElevatorId)
                                .ToListAsync();
                        }
                        else if (storedNotification.CameraNotification != null)
                        {
                            // The association built here has no CameraPreset, so the PTZ step
                            // below always skips it.
                            associations.Add(new CameraAssociation()
                            {
                                Camera = await db.AllCameras.Include(e => e.CameraIntegrator).FirstOrDefaultAsync(e => e.Id == storedNotification!.CameraNotification!.CameraId),
                                CameraId = storedNotification!.CameraNotification!.CameraId,
                            });
                        }
                    }
                    else if (storedNotification?.CameraNotification != null)
                    {
                        // Same single-camera association as above, but with no stored association
                        // time, so OccuredOnLocal stays the reference time.
                        associations.Add(new CameraAssociation()
                        {
                            Camera = await db.AllCameras.Include(e => e.CameraIntegrator).FirstOrDefaultAsync(e => e.Id == storedNotification!.CameraNotification!.CameraId),
                            CameraId = storedNotification!.CameraNotification!.CameraId,
                        });
                    }
                    else if (storedNotification?.IntercomNotification != null)
                    {
                        // The Integration is loaded because GetIntercomSnapshot needs its
                        // RecordingServerId to find the recording session.
                        intercom = await db.Intercoms.Include(e => e.Integration).Where(e => e.Id == storedNotification!.IntercomNotification!.IntercomId).FirstOrDefaultAsync();
                    }

                    // Nothing to act on, so no options are read and no snapshot task is created; a
                    // sink awaiting OnSnapshot (e-mail) is given no snapshots.
                    if (associations.Count == 0 && intercom == null)
                    {
                        msg.OnSnapshot?.TrySetResult(new List<SnapshotResult>());
                        return false;
                    }

                    // A missing or unparseable value leaves useSecondaryStream false, so the
                    // primary profile is used.
                    bool.TryParse(msg.MetadataResults.Options["_system"]["UseSecondaryStream"], out bool useSecondaryStream);

                    if (!int.TryParse(msg.MetadataResults.Options["_system"]["PreBuffer"], out int preBuffer))
                        preBuffer = 0;

                    // PostBuffer falls back to 30 when it does not parse or when both buffers are
                    // zero. For example, Pre "0" with Post "0" gives 30, while Pre "5" with Post
                    // "0" keeps 0.
                    if (!int.TryParse(msg.MetadataResults.Options["_system"]["PostBuffer"], out int postBuffer) ||
                        (postBuffer == 0 && preBuffer == 0))
                        postBuffer = 30;

                    // Zero makes the snapshot helpers use the notification's own ExpiresOn instead
                    // of a day count.
                    if (!int.TryParse(msg.MetadataResults.Options["_system"]["RetentionPeriod"], out int retentionPeriod))
                        retentionPeriod = 0;

                    // Snapshots are persisted only when the "database" sink has a "_system" rule
                    // that is not a deny rule. Otherwise they are only returned in memory.
                    bool savedNotification = msg.RuleResults.Results.TryGetValue("database", out var dbResults) && dbResults.TryGetValue("_system", out var dbRule) && !dbRule.IsDenyRule;

                    var snapshotTasks = new List<Task<SnapshotResult>>();

                    var snapshotTime = cameraAssociationTime;
                    if (int.TryParse(msg.MetadataResults.Options["_system"]["Offset"], out int offset))
                    {
                        // The offset is in milliseconds and moves the requested time earlier. For
                        // example, an offset of 500 requests the image from half a second before
                        // the association time.
                        snapshotTime = snapshotTime.AddMilliseconds(-offset);
                    }

                    // Intercoms don't support snapshot config yet!
                    if (associations.Count > 0)
                    {
                        // The action set comes from the first association's integrator type and
                        // serves every camera in the loop. Each call still passes that camera's
                        // own CameraIntegratorId.
                        var integrator = associations.First().Camera.CameraIntegrator;
                        var actions = _cameraActionFactory.GetActions(integrator.IntegratorType);
                        foreach (var association in associations)
                        {
                            var camId = association.CameraId;

                            // Cameras that are not LocalCamera keep profile 0.
                            int? profileId = 0;

                            // A child LocalCamera is addressed through its parent's id. The
                            // profile is the secondary one when it is requested and exists,
                            // otherwise the primary one, otherwise 0.
                            if (association.Camera is LocalCamera localCamera)
                            {
                                if (localCamera.ParentCameraId.HasValue)
                                    camId = localCamera.ParentCameraId.Value;

                                profileId = useSecondaryStream && localCamera.SecondaryProfileId is not null
                                    ? localCamera.SecondaryProfileId.Value
                                    : localCamera.PrimaryProfileId ?? 0;
                            }

                            // Move to preset
                            if (msg.Notification.Metadata.Contains("ptz") && !string.IsNullOrEmpty(association.CameraPreset))
                            {
                                try
                                {
                                    // Failures are only logged, so recording and snapshots for
                                    // this camera, and the remaining cameras, still run.
                                    await actions.MoveToPreset(msg.TenantId, association.Camera.CameraIntegratorId, camId, association.CameraPreset, profileId);
                                }
                                catch (Exception errorEx)
                                {
                                    _logger.LogError("Failed to move to preset {0} for {1}: {2}", association.CameraPreset, association.Camera.Name, errorEx.Message);
                                }
                            }

                            // Camera recording
                            if (msg.Notification.Metadata.Contains("record"))
                            {
                                try
                                {
                                    await actions.TriggerRecording(msg.TenantId, association.Camera.CameraIntegratorId, camId, preBuffer, postBuffer, profileId);
                                }
                                catch (Exception errorEx)
                                {
                                    _logger.LogError("Failed to trigger recording for {0}: {1}", association.Camera.Name, errorEx.Message);
                                }
                            }

                            // Snapshot
                            if (msg.Notification.Metadata.Contains("snapshot"))
                            {
                                try
                                {
                                    // GetSnapshot is not awaited here, so each camera's snapshot
                                    // runs concurrently with the rest of the loop. GetSnapshot
                                    // catches its own errors and returns null, so this catch only
                                    // sees failures thrown before its first await.
                                    snapshotTasks.Add(GetSnapshot(msg, association, savedNotification, camId, profileId, snapshotTime, actions, retentionPeriod));
                                }
                                catch (Exception errorEx)
                                {
                                    _logger.LogError("Failed to retrieve snapshot from camera {0} for notification {1}: {2}", association.Camera.Name, msg.Notification.UniqueId, errorEx.Message);
                                }
                            }
                        }
                    }

                    if (intercom != null && storedNotification?.CallNotification != null)
                    {
                        // An intercom snapshot needs the call id, so intercom notifications
                        // without a CallNotification get no snapshot.
                        snapshotTasks.Add(GetIntercomSnapshot(msg, intercom, storedNotification.CallNotification.CallId, savedNotification, retentionPeriod));
                    }

                    if (snapshotTasks.Count > 0)
                    {
                        // This continuation is not awaited, so ProcessItem returns and the
                        // consumer moves on while snapshots complete. The results keep the order
                        // of snapshotTasks, with null for each fetch that failed.
                        _ = Task.WhenAll(snapshotTasks).ContinueWith(t =>
                        {
                            msg.OnSnapshot.TrySetResult(snapshotTasks.Select(e => e.Result).ToList());
                        });
                    }
                    else
                        msg.OnSnapshot?.TrySetResult(new List<SnapshotResult>());

                    _logger.LogDebug("Done process Camera event {0} {1} {2}",
                        msg.Notification.OccuredOnLocal,
                        msg.Notification.NotificationType,
                        msg.Notification.NotificationValue);
                }
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are logged, and the item still counts as
                // handled.
                _logger.LogError("Camera sink encountered an error: {0}", ex.Message);
                _logger.LogError(ex.StackTrace);
                msg.OnSnapshot?.TrySetResult(new List<SnapshotResult>());
            }

            return true;
        }

        /// <summary>
        /// Awaits each item before receiving the next one, which keeps processing sequential.
        /// ReceiveAsync suspends the loop until a message is posted.
        /// </summary>
        private async Task<ISourceBlock<ProcessedNotification>> ConsumeAsync(ISourceBlock<ProcessedNotification> source)
        {
            // While the sink is enabled, the condition short-circuits and the loop waits on
            // ReceiveAsync. After Shutdown it depends on OutputAvailableAsync instead.
            while (!Disabled || await source.OutputAvailableAsync())
            {
                var msg = await source.ReceiveAsync();
                try
                {
                    await ProcessItem(msg);
                }
                catch (Exception ex)
                {
                    // ProcessItem catches its own errors, so this only guards against anything
                    // that escapes it and keeps the loop alive.
                    _logger.LogError("Error parsing camera notification: " + ex.Message);
                    _logger.LogError(ex.StackTrace);
                }
            }

            _logger.LogWarning("Snapshot queue stopping {0}", Disabled);

            return source;
        }

        /// <summary>
        /// Returns null when the recording server has no session, when the call yields no response,
        /// when the image is empty, or on any exception, so it never throws to its caller.
        /// </summary>
        private async Task<SnapshotResult> GetIntercomSnapshot(ProcessedNotification msg, Intercom intercom, Guid callId, bool savedNotification, int retentionPeriod)
        {
            try
            {
                if (!_recordingSessionStore.TryGetSession(msg.TenantId, intercom.Integration.RecordingServerId, out var session))
                {
                    _logger.LogWarning("Failed to retrieve snapshot from intercom {0}, Recording Server offline.", intercom.Name);
                    return null;
                }

                // The snapshot is fetched by call id over the recording server connection and
                // arrives as base64 text, which is decoded below.
                var response = await session.Connection.RetrieveCallSnapshot(callId);

                if (response is null)
                {
                    return null;
                }

                var snapResult = new SnapshotResult
                {
                    CameraName = intercom.Name,
                    CameraId = intercom.Id,
                    Snapshot = Convert.FromBase64String(response.Snapshot),
                    Saved = savedNotification,
                };

                if (snapResult.Snapshot.Length == 0)
                {
                    _logger.LogWarning("Empty snapshot result received for {0}", snapResult.CameraName);
                    return null;
                }

                // Quota is enforced for the incoming byte count before the image is written. The
                // row is saved before analytics and clients are notified, so its Id can be handed
                // on and copied into the result.
                if (savedNotification)
                {
                    using var db = await _tenantDatabaseLocator.LocateDatabase(msg.TenantId);

                    await _snapshotSpaceManager.EnforceQuotaAsync(db, msg.TenantId, snapResult.Snapshot.Length);

                    await _snapshotStorage.SaveAsync(
                        msg.TenantId,
                        SnapshotKey.ForNotificationIntercom(msg.Notification.UniqueId, intercom.Id),
                        snapResult.Snapshot);

                    var camSnap = new CameraSnapshot
                    {
                        IntercomId = intercom.Id,
                        NotificationId = msg.Notification.UniqueId,
                        Size = snapResult.Snapshot.Length,
                        Time = DateTime.UtcNow,
                        ExpiresOn = retentionPeriod == 0 ? msg.Notification.ExpiresOn : DateTime.UtcNow.AddDays(retentionPeriod),
                    };

                    db.CameraSnapshots.Add(camSnap);

                    await db.SaveChangesAsync();

                    // Because && binds tighter than ||, analytics runs either for a positive
                    // engine id or when the response already carries detected objects. In the
                    // second case an unparsed id reaches Enqueue as 0.
                    if (int.TryParse(msg.MetadataResults.Options["_system"]["AnalyticsEngineId"], out int aeId) && aeId > 0 ||
                        response.Metadata?.Objects?.Count > 0)
                    {
                        await _snapshotProcessor.Enqueue(
                            camSnap,
                            msg,
                            response,
                            aeId);
                    }

                    // Clients in the tenant's status group for this intercom receive only the
                    // intercom id and the notification id, not the image.
                    await _hub.Clients.Groups($"tenant::{msg.TenantId}::status::Intercom::{intercom.Id}").SendAsync(
                        "snapshot",
                        intercom.Id,
                        msg.Notification.UniqueId);

                    snapResult.Id = camSnap.Id;
                }

                return snapResult;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to get Intercom Snapshot for {Name} call {callId}: {Message}", intercom.Name, callId, ex.Message);

                return null;
            }
        }

        /// <summary>
        /// cameraId is the id used for device calls, which is the parent for child local cameras,
        /// while association.CameraId is the linked camera. The storage key and SignalR group use
        /// the linked camera, while the database row and thumbnail use cameraId.
        /// </summary>
        private async Task<SnapshotResult> GetSnapshot(
            ProcessedNotification msg,
            CameraAssociation association,
            bool savedNotification,
            int cameraId,
            int? profileId,
            DateTime cameraAssociationTime,
            ICameraIntegratorActions actions,
            int retentionPeriod)
        {
            try
            {
                var allowedDriftSeconds = 0;
                // AllowedDrift is read in seconds; when it is absent or does not parse, the drift
                // stays 0.
                if (msg.MetadataResults.Options["_system"].TryGetValue("AllowedDrift", out var strAllowedDrift)) int.TryParse(strAllowedDrift, out allowedDriftSeconds);

                // A time is requested only when the notification is no older than the drift
                // window; otherwise null is passed. With a drift of 10, an event 4 seconds old
                // requests cameraAssociationTime, while one 15 seconds old passes null.
                var snapshotResult = await actions.GetSnapshot(
                    msg.TenantId,
                    association.Camera.CameraIntegratorId,
                    cameraId,
                    DateTime.UtcNow.AddSeconds(-allowedDriftSeconds) <= msg.Notification.OccuredOnUTC ? cameraAssociationTime : null,
                    profileId,
                    AnalyticsType.Thumbnail);

                if (snapshotResult is null)
                {
                    _logger.LogError("Failed to retrieve snapshot due to: No snapshot available.");
                    return null;
                }

                // Any response other than SUCCESS is logged with its reason and yields null, just
                // like a missing response.
                if (snapshotResult.Result != CommandResult.Success)
                {
                    _logger.LogError("Failed to retrieve snapshot due to {Result}: {Error}", snapshotResult.Result, snapshotResult.Error);
                    return null;
                }

                var snapResult = new SnapshotResult
                {
                    CameraId = association.CameraId,
                    CameraName = association.Camera.Name,
                    Snapshot = Convert.FromBase64String(snapshotResult.Snapshot),
                    Saved = savedNotification,
                };

                if (snapResult.Snapshot.Length == 0)
                {
                    _logger.LogWarning("Empty snapshot result received for {0}", association.Camera.Name);
                    return null;
                }

                if (savedNotification)
                {
                    using var db = await _tenantDatabaseLocator.LocateDatabase(msg.TenantId);

                    await _snapshotSpaceManager.EnforceQuotaAsync(db, msg.TenantId, snapResult.Snapshot.Length);

                    await _snapshotStorage.SaveAsync(
                        msg.TenantId,
                        SnapshotKey.ForNotificationCamera(msg.Notification.UniqueId, association.CameraId),
                        snapResult.Snapshot);

                    var camSnap = new CameraSnapshot
                    {
                        CameraId = cameraId,
                        CameraProfileId = profileId,
                        NotificationId = msg.Notification.UniqueId,
                        Size = snapResult.Snapshot.Length,
                        Time = cameraAssociationTime,
                        ExpiresOn = retentionPeriod == 0 ? msg.Notification.ExpiresOn : cameraAssociationTime.AddDays(retentionPeriod),
                    };

                    db.CameraSnapshots.Add(camSnap);

                    await db.SaveChangesAsync();

                    if (int.TryParse(msg.MetadataResults.Options["_system"]["AnalyticsEngineId"], out int aeId) && aeId > 0 ||
                        snapshotResult.Metadata?.Objects?.Count > 0)
                    {
                        await _snapshotProcessor.Enqueue(
                            camSnap,
                            msg,
                            snapshotResult,
                            aeId);
                    }

                    // The signal goes to the status group of the linked camera, whose id is also
                    // sent, together with the notification id.
                    await _hub.Clients.Groups($"tenant::{msg.TenantId}::status::Camera::{association.CameraId}").SendAsync(
                        "snapshot",
                        association.CameraId,
                        msg.Notification.UniqueId);

                    snapResult.Id = camSnap.Id;
                }

                // Save snapshot as camera thumbnail if the integrator is set to use notification snapshots.
                if (association.Camera.CameraIntegrator.SnapshotUseNotification)
                {
                    await _snapshotStorage.SaveAsync(
                        msg.TenantId,
                        SnapshotKey.ForCameraThumbnail(cameraId),
                        snapResult.Snapshot);
                }

                return snapResult;
            }
            catch (Exception ex)
            {
                // Passing the exception keeps the stack trace in the log; null makes the
                // aggregated result show this camera as failed.
                _logger.LogError(ex, "Failed to get snapshot: " + ex.Message);
                return null;
            }
        }
    }
}
