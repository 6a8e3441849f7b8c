/*
 * Exposes HTTP endpoints that add, inspect and update local cameras belonging to recording
 * servers, scoped to what the signed-in admin's session may modify. Every handler opens a tenant
 * database context, resolves the admin session and finds the target through `FilterSoftDeleted`
 * and `FilterActorByPermission` with `CameraIntegratorModify`. Writes record admin activity rows
 * in the same context and save once at the end, so an early error return leaves nothing persisted.
 * After a successful save, the add and update handlers look up the live recording session for the
 * camera's server. If one exists, they register a fresh config token and hand the new or changed
 * camera to that session's config.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.CameraIntegrationService;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Email;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.RealTime;
using System.ComponentModel.DataAnnotations;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;
using ModelBinderNS = ProtectorNet.ModelBinder.ModelBinder;
using ProtectorNet.CacheTools;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    /// <summary>
    /// Requests must authenticate through one of the listed schemes, and the whole controller is
    /// unreachable unless the ONVIF support feature flag is on.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.Cameras)]
    public class CameraConfigurationService : SydeRo
    {
        /// <summary>
        /// Supplies the timestamps written to `CreatedOn` and `LastUpdated`, which keeps the clock
        /// replaceable in tests.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Looked up by tenant and recording server id after saves, so configuration changes reach
        /// a running session.
        /// </summary>
        private readonly IRecordingSessionStore _recordingSessionStore;
        /// <summary>
        /// Read only by `QueryCameraDetails` to attach the camera's live state values.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// Chooses the recording actions that match a camera integrator's type.
        /// </summary>
        private readonly ICameraActionFactory _cameraActionFactory;

        /// <summary>
        /// The first five dependencies go to the base class; the last four are kept for this
        /// controller's own handlers.
        /// </summary>
        public CameraConfigurationService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            ITimeProvider timeProvider, IRecordingSessionStore recordingSessionStore, IStatusTracker statusTracker,
            ICameraActionFactory cameraActionFactory) : base(multiTenantConfigurationManager, dbLocator, linkingManager,
            adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _recordingSessionStore = recordingSessionStore;
            _statusTracker = statusTracker;
            _cameraActionFactory = cameraActionFactory;
        }

        /// <summary>
        /// Add camera under a camera integrator.
        /// </summary>
        [HttpPost("/api/Cameras")]
        public async Task<ActionResult<GenericAddResponse>> AddCamera(
            [FromBody] AddCameraRequest request)
        {
            // The context is disposed when the request ends, which discards any tracked changes
            // that were never saved.
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The server must be non-deleted and pass the permission filter, otherwise the request
            // gets a not-found error on `RecordingServerId`.
            var server = await db
                .RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .FirstOrDefaultAsync(e => e.Id == request.RecordingServerId);
            if (server == null)
                return ReturnNotFoundError(nameof(request.RecordingServerId), request.RecordingServerId);

            // Duplicates are checked per server only: the same IP address under a different
            // recording server is accepted, and soft-deleted cameras do not block reuse.
            var existingCamera = await db.LocalCameras.FilterSoftDeleted().FirstOrDefaultAsync(e =>
                e.IpAddress == request.IpAddress && e.CameraIntegratorId == request.RecordingServerId);
            if (existingCamera != null)
                return await ReturnValidationError(
                    "Camera with same IP Address already exists for this camera integrator");

            // The new camera takes its partition from the parent server and starts enabled. Both
            // timestamps come from separate `UtcNow` calls.
            var camera = new LocalCamera
            {
                CameraIntegratorId = request.RecordingServerId,
                Name = request.Name,
                PartitionId = server.PartitionId,
                Enable = true,
                Description = request.Description,
                IpAddress = request.IpAddress,
                Username = request.Username,
                Password = request.Password,
                CreatedOn = _timeProvider.UtcNow(),
                LastUpdated = _timeProvider.UtcNow()
            };
            db.LocalCameras.Add(camera);
            // The activity entry is added before the save so the camera and its log row commit
            // together.
            _adminActivityFactory.Create(db, camera, ActivityType.Added);
            
            // Saving first lets the database assign `camera.Id`, which the session config and the
            // response both need.
            await db.SaveChangesAsync();
       
            // `ConfigId` stays null when no live `RecordingSession` exists for this server; the
            // camera is then only stored in the database.
            Guid? configId=null;
            if (_recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var iSession) &&
                iSession is RecordingSession recordingSession)
            {
                // The token is tied to the admin's user name and the same GUID keys the camera in
                // the session config.
                configId = Guid.NewGuid();
                recordingSession.AddConfigToken(session.UserName, configId.Value);
                recordingSession.Config.Add(configId.Value, camera);
            }

            // The response carries the new id and, when a session was updated, the config token.
            return Ok(new CameraConfigResponse(){Id = camera.Id, ConfigId = configId});
        }

        /// <summary>
        /// Query camera profiles  under a camera
        /// </summary>
        [HttpGet("/api/Cameras/{CameraId}/Profiles")]
        public async Task<ActionResult<GenericListResponse<CameraProfile>>> QueryCameraProfiles(
            [FromRoute] int cameraId,
            CancellationToken ct = default
        )
        {
            // Read-only query; no activity is logged and nothing is saved.
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Permission is checked on the owning server before descending to cameras. A camera id
            // that is missing, deleted or not a `LocalCamera` yields an empty list with status 200
            // rather than not-found. Only profiles with a null `DeletedOn` are returned, each with
            // its analytics loaded.
            var profiles = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Cameras)
                .Where(e => e.Id == cameraId)
                .FilterSoftDeleted()
                .OfType<LocalCamera>()
                .SelectMany(e => e.Profiles.Where(e=>e.DeletedOn == null))
                .Include(e => e.Analytics)
                .ToListAsync(ct);
            return Ok(new GenericListResponse<CameraProfile>(profiles));
        }
        
        /// <summary>
        /// Queries recordings the camera has.
        /// </summary>
        [HttpGet("/api/Camera/{CameraId}/Profiles/{ProfileId}/Recordings")]
        public async Task<IActionResult> QueryCameraRecordings(
            [FromRoute] int cameraId,
            [FromRoute] int profileId,
            [FromQuery] string motionRegions = "")
        {
            // The camera must be visible through the permission filter, or the response is
            // not-found on `cameraId`.
            using var db = await GetDb();
            var session = await GetAdminSession();
            // This query starts from `CameraIntegrators` and applies the soft-delete and
            // permission filters to the cameras. It includes the integrator so its type can pick
            // the recording actions.
            var camera = await db.CameraIntegrators
                .SelectMany(e => e.Cameras)
                .Include(e => e.CameraIntegrator)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .Where(e => e.Id == cameraId).FirstOrDefaultAsync();
            if (camera == null)
                return ReturnNotFoundError(nameof(cameraId), cameraId);
            var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
            if (actions == null)
                return await ReturnValidationError(cameraId, new ValidationResult($"Recordings are not supported by {camera.CameraIntegrator.IntegratorType}"));
            var camId = camera.Id;
            // A local camera with a parent reads recordings stored under the parent's id. For
            // example, camera 12 with parent 7 queries recordings for 7 while keeping the
            // requested profile id.
            if (camera is LocalCamera localCam && localCam.ParentCameraId.HasValue)
            {
                camId = localCam.ParentCameraId.Value;
            }
            // `motionRegions` defaults to an empty string and is passed through unchanged to the
            // integrator's range lookup.
            var recordingRange = await actions.GetRecordingRange(session.TenantId,
                camera.CameraIntegratorId, camId,
                profileId, motionRegions);

            return Ok(recordingRange);
        }

        /// <summary>
        /// Query camera details.
        /// </summary>
        [HttpGet("/api/Cameras/{CameraId}/Details")]
        public async Task<ActionResult<GenericListResponse<CameraVideoSourceConfiguration>>>
            QueryCameraDetails(
                [FromRoute] int cameraId,
                CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // `AsSplitQuery` issues one SQL query per included collection. Otherwise the many
            // includes would be joined into a single row product that grows multiplicatively.
            var camera = await db
                .RecordingServers
                .AsSplitQuery()
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Cameras)
                .Where(e => e.Id == cameraId)
                .OfType<LocalCamera>()
                .Include(e => e.VideoSources)
                .Include(e => e.VideoSourceConfigs)
                .Include(e => e.VideoEncoderConfigs)
                .Include(e => e.Profiles.Where(e=>e.DeletedOn == null)).ThenInclude(e => e.MotionRules)
                .Include(e => e.AudioEncoderConfigs)
                .Include(e => e.PTZPresets)
                .Include(e => e.Analytics).ThenInclude(e => e.CellMotion).ThenInclude(e => e.Rules)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct);
            // Non-local cameras are removed by `OfType`, so they also end up here as not-found.
            if (camera == null)
                return ReturnNotFoundError(nameof(cameraId), cameraId);
            // Live state is looked up as a child of the recording server's status entity. When
            // none is tracked, `State` is returned as null.
            var statusEntity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.CameraIntegrator,
                camera.CameraIntegratorId, StatusEntityCategory.Camera, cameraId);
            // Each state entry is flattened to its key and inner `Value`, dropping the wrapper
            // object.
            return Ok(new CameraResult() { Result = camera,
                State = statusEntity?.States.ToDictionary(e=>e.Key,e=>e.Value.Value) });
        }

        /// <summary>
        /// Update camera under a camera integrator.
        /// </summary>
        [HttpPut("/api/Cameras/{CameraId}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateCamera(
            [FromRoute] int cameraId,
            [FromBody] UpdateCameraRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // One timestamp is taken up front so every row touched in this request gets the same
            // `LastUpdated`.
            var now = _timeProvider.UtcNow();
            // The camera and all its configuration collections are loaded tracked, so the binders
            // below edit entities the final `SaveChangesAsync` will persist.
            var camera = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Cameras)
                .OfType<LocalCamera>()
                .Include(e => e.VideoSources)
                .Include(e => e.VideoSourceConfigs)
                .Include(e => e.VideoEncoderConfigs)
                .Include(e => e.Profiles.Where(e=>e.DeletedOn == null)).ThenInclude(e => e.MotionRules)
                .Include(e => e.AudioEncoderConfigs)
                .Include(e => e.PTZPresets)
                .Include(e => e.Analytics).ThenInclude(e => e.CellMotion).ThenInclude(e => e.Rules)
                .FilterSoftDeleted()
                .Where(e => e.Id == cameraId)
                .FirstOrDefaultAsync();

            if (camera == null)
                return ReturnNotFoundError(nameof(cameraId), cameraId);
            // Each request section is optional; a null section leaves that part of the camera
            // untouched.
            if (request.Camera != null)
            {
                await ModelBinderNS.Bind(camera, request.Camera, db);
                camera.LastUpdated = now;
                _adminActivityFactory.Create(db, camera, ActivityType.Modified);
            }

            if (request.Profiles != null)
            {
                // The loop stops at the first unknown profile id. Changes bound before that point
                // are never saved, because the save comes only at the end.
                foreach (var profile in request.Profiles)
                {
                    var row = camera.Profiles.FirstOrDefault(e => e.Id == profile.Id);
                    if (row == null)
                        return ReturnNotFoundError("ProfileId", profile.Id);

                    // A non-empty `ScheduleId` is accepted only when the camera's recording server
                    // has at least one non-deleted storage entry.
                    if (profile.Properties.Any(e => e.Name == nameof(CameraProfile.ScheduleId) && !string.IsNullOrEmpty(e.Value?.ToString())))
                    {
                        var hasStorage = await db.RecordingStorage.FilterSoftDeleted().AnyAsync(e =>
                            e.RecordingServerId == camera.CameraIntegratorId);
                        if (!hasStorage)
                            return await ReturnValidationError(nameof(CameraProfile.ScheduleId),
                                new ValidationResult($"Cannot set recording schedule without storage configured."));
                    }

                    // Missing values are taken from the stored profile before comparing. For
                    // example, a stored pre-buffer of 5 with a requested pre-motion of 10 is
                    // rejected, while equal values pass.
                    if ((profile.Properties.Any(e=>e.Name == nameof(CameraProfile.PreMotionDuration))||profile.Properties.Any(e=>e.Name== nameof(CameraProfile.PreBufferDuration))))
                    {
                        var preBufferDuration = profile.Properties.FirstOrDefault(e=>e.Name== nameof(CameraProfile.PreBufferDuration))?.Value ?? row.PreBufferDuration;
                        var preMotionDuration = profile.Properties.FirstOrDefault(e=>e.Name== nameof(CameraProfile.PreMotionDuration))?.Value ?? row.PreMotionDuration;
                        if (Int32.Parse(preBufferDuration.ToString()) < Int32.Parse(preMotionDuration.ToString()))
                        {
                            return await ReturnValidationError("Pre buffer duration must be bigger than pre motion duration");
                        }
                    
                    }

                    
                    // The activity entry is logged against the profile with the camera as related
                    // entity, after the property values are applied.
                    await ModelBinderNS.Bind(row, profile.Properties, db);
                    row.LastUpdated = now;
                    _adminActivityFactory.Create(db, row, ActivityType.Updated, camera);
                }
            }

            if (request.VideoSources != null)
            {
                // Video sources follow the same match-by-id, bind, stamp and log pattern as
                // profiles.
                foreach (var videoSource in request.VideoSources)
                {
                    var row = camera.VideoSources.FirstOrDefault(e => e.Id == videoSource.Id);
                    if (row == null)
                        return ReturnNotFoundError("VideoSourceId", videoSource.Id);

                    await ModelBinderNS.Bind(row, videoSource.Properties, db);
                    row.LastUpdated = now;
                    _adminActivityFactory.Create(db, row, ActivityType.Updated, camera);
                }
            }

            if (request.VideoSourceConfigs != null)
            {
                // Only configurations already loaded for this camera can be updated; unknown ids
                // end the request with not-found.
                foreach (var videoSourceCfg in request.VideoSourceConfigs)
                {
                    var row = camera.VideoSourceConfigs.FirstOrDefault(e => e.Id == videoSourceCfg.Id);
                    if (row == null)
                        return ReturnNotFoundError(nameof(videoSourceCfg), videoSourceCfg.Id);

                    await ModelBinderNS.Bind(row, videoSourceCfg.Properties, db);
                    row.LastUpdated = now;
                    _adminActivityFactory.Create(db, row, ActivityType.Updated, camera);
                }
            }

            if (request.VideoEncoders != null)
            {
                // Encoder updates bind generic property lists, so which fields change depends
                // entirely on the names sent.
                foreach (var videoEncoder in request.VideoEncoders)
                {
                    var row = camera.VideoEncoderConfigs.FirstOrDefault(e => e.Id == videoEncoder.Id);
                    if (row == null)
                        return ReturnNotFoundError("VideoEncoderId", videoEncoder.Id);

                    await ModelBinderNS.Bind(row, videoEncoder.Properties, db);
                    row.LastUpdated = now;
                    _adminActivityFactory.Create(db, row, ActivityType.Updated, camera);
                }
            }

            if (request.Analytics != null)
            {
                // Analytics rows are matched by id. When either the request or the stored row has
                // no cell-motion block, the row is skipped silently.
                foreach (var analytics in request.Analytics)
                {
                    var row = camera.Analytics.FirstOrDefault(e => e.Id == analytics.Id);
                    if (row == null)
                        return ReturnNotFoundError(nameof(camera.Analytics), analytics.Id);
                    // Tracks whether any value actually changed, so an activity entry and a new
                    // timestamp are written only for real edits.
                    var updated = false;
                    if (analytics.CellMotion != null && row.CellMotion != null)
                    {
                        if (row.CellMotion.Sensitivity != analytics.CellMotion.Sensitivity)
                        {
                            row.CellMotion.Sensitivity = analytics.CellMotion.Sensitivity;
                            updated = true;
                        }

                        // A rule whose id matches no stored rule, such as id 0, is added as a new
                        // rule linked to this analytics row. Its id is assigned on save.
                        foreach (var rule in analytics.CellMotion.Rules)
                        {
                            var dbRule = row.CellMotion.Rules.FirstOrDefault(e => e.Id == rule.Id);
                            if (dbRule == null)
                            {
                                updated = true;
                                row.CellMotion.Rules.Add(new ONVIFCellMotionRule()
                                {
                                    Name = rule.Name,
                                    MinCount = rule.MinCount,
                                    ActiveCells = rule.ActiveCells,
                                    AlarmOffDelay = rule.AlarmOffDelay,
                                    AlarmOnDelay = rule.AlarmOnDelay,
                                    Analytics = row
                                });
                            }

                            else
                            {
                                // Existing rules are compared field by field and only differing
                                // fields are assigned.
                                if (dbRule.Name != rule.Name)
                                {
                                    dbRule.Name = rule.Name;
                                    updated = true;
                                }

                                if (dbRule.MinCount != rule.MinCount)
                                {
                                    dbRule.MinCount = rule.MinCount;
                                    updated = true;
                                }

                                if (dbRule.ActiveCells != rule.ActiveCells)
                                {
                                    dbRule.ActiveCells = rule.ActiveCells;
                                    updated = true;
                                }

                                if (dbRule.AlarmOffDelay != rule.AlarmOffDelay)
                                {
                                    dbRule.AlarmOffDelay = rule.AlarmOffDelay;
                                    updated = true;
                                }

                                if (dbRule.AlarmOnDelay != rule.AlarmOnDelay)
                                {
                                    dbRule.AlarmOnDelay = rule.AlarmOnDelay;
                                    updated = true;
                                }
                            }
                        }

                        updated = row.CellMotion.Rules.RemoveAll(e => e.Id > 0 && !analytics.CellMotion.Rules.Any(f => f.Id == e.Id)) >
                                  0 || updated;
                        // Logs one activity entry for the whole analytics row, not one per rule.
                        if (updated)
                        {
                            row.LastUpdated = now;
                            _adminActivityFactory.Create(db, row, ActivityType.Updated, camera);
                        }
                    }
                }
            }

            if (request.ServerMotionRules != null)
            {
                // Each server motion rule must name a non-deleted profile of this camera;
                // otherwise the request ends with a validation error and nothing is saved.
                foreach (var rule in request.ServerMotionRules)
                {
                    var profile = camera.Profiles.FirstOrDefault(e => e.Id == rule.ProfileId);
                    if (profile == null)
                        return await ReturnValidationError(
                            $"No profile found with Id {rule.ProfileId} for ServerMotionRule");
                    // Profiles loaded without rules may have a null list, which is replaced before
                    // rules are searched or added.
                    if(profile.MotionRules == null) profile.MotionRules = new List<CameraCellMotionDetectorRule>();
                    // Only positive ids are matched, so a rule sent with id 0 always creates a new
                    // `ServerMotionRule`.
                    var point=profile.MotionRules.OfType<ServerMotionRule>().FirstOrDefault(e=>e.Id>0&&e.Id == rule.Id);
                    if (point == null)
                    {
                        // Region values are stored as one comma-joined string; for example regions
                        // 1, 4 and 7 become "1,4,7".
                        point = new ServerMotionRule()
                        {
                            Name=rule.Name,
                            CameraProfileId=profile.Id,
                            Color=rule.Color,
                            Regions=string.Join(",", rule.Regions),
                            VectorDetections=rule.VectorDetections,
                            VectorThreshold=rule.VectorThreshold,
                            OnDetections=rule.OnDetections,
                            OffDetections=rule.OffDetections,
                            TotalFrames=rule.TotalFrames,
                            MinDetectionLength=rule.MinDetectionLength,
                        };
                        profile.MotionRules.Add(point);
                        // New rules are logged as added against the profile; matched rules are
                        // overwritten in full and logged as updated.
                        _adminActivityFactory.Create(db, point, ActivityType.Added, profile);
                    }
                    else
                    {
                        point.Name=rule.Name;
                        point.Color=rule.Color;
                        point.Regions=string.Join(",", rule.Regions);
                        point.VectorDetections=rule.VectorDetections;
                        point.VectorThreshold=rule.VectorThreshold;
                        point.OnDetections=rule.OnDetections;
                        point.OffDetections=rule.OffDetections;
                        point.TotalFrames=rule.TotalFrames;
                        point.MinDetectionLength=rule.MinDetectionLength;
                        _adminActivityFactory.Create(db, point, ActivityType.Updated, profile);
                    }
                    // Stored rules on this profile with a positive id absent from the whole
                    // request list are logged as deleted, then removed. Rules just added still
                    // have id 0, so they survive. Because this runs per request rule, later passes
                    // over the same profile find nothing more to remove.
                    var toBeRemoved=profile.MotionRules.Where(e=>e is ServerMotionRule&&e.Id>0&&!request.ServerMotionRules.Any(f=>f.Id==e.Id)).ToList();
                    foreach(var remove in toBeRemoved)
                        _adminActivityFactory.Create(db, remove, ActivityType.Deleted, profile);
                    profile.MotionRules.RemoveAll(toBeRemoved.Contains);
                }
            }

            // Every section's changes and activity entries are committed in this single save.
            var updateRecord = await db.SaveChangesAsync();
            // The live session is touched only after the database save succeeds, so it never sees
            // unsaved settings.
            Guid? configId=null;
            if (_recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var iSession) &&
                iSession is RecordingSession recordingSession)
            {
                configId = Guid.NewGuid();
                // Schedules are synced before the new config token is registered and the camera is
                // pushed.
                await recordingSession.Config.SyncSchedules();
                recordingSession.AddConfigToken(session.UserName, configId.Value);
                // For a child camera, the parent is loaded and given the child's configuration
                // collections, and the session is updated with the parent. No save follows these
                // assignments in this method, so they only shape what the session receives.
                if (camera.ParentCameraId.HasValue)
                {
                    var parent = await db.RecordingServers
                        .FilterSoftDeleted()
                        .SelectMany(e => e.Cameras)
                        .OfType<LocalCamera>()
                        .FilterSoftDeleted()
                        .Where(e => e.Id == camera.ParentCameraId)
                        .FirstOrDefaultAsync();
                    parent.Profiles = camera.Profiles;
                    parent.VideoSources = camera.VideoSources;
                    parent.VideoSourceConfigs = camera.VideoSourceConfigs;
                    parent.VideoEncoderConfigs = camera.VideoEncoderConfigs;
                    parent.AudioEncoderConfigs = camera.AudioEncoderConfigs;
                    parent.Analytics = camera.Analytics;
                    recordingSession.Config.Update(configId.Value, parent);
                }
                else
                {
                    recordingSession.Config.Update(configId.Value, camera);
                }
            }

            // The response echoes the route id together with the session config token, which stays
            // null when no session was found.
            return Ok(new CameraConfigResponse(){Id = cameraId, ConfigId = configId});
        }
    }
}
