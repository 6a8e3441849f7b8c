/*
 * Gives authorised administrators camera actions: snapshots, PTZ moves and presets, video export,
 * camera discovery, and resync, reboot or factory reset. Every endpoint follows the same path. It
 * opens the tenant database and the admin session, then loads the camera or server, skipping
 * soft-deleted rows and rows the session lacks the endpoint's permission for. A missing row
 * becomes a not-found error. For a LocalCamera with a ParentCameraId, the parent's id is what goes
 * to the recording side. Commands then go either through the integrator actions from
 * ICameraActionFactory or through the live connection held in IRecordingSessionStore for the
 * tenant and integrator. When neither is available, the caller gets an offline or unsupported
 * validation error.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService;

/// <summary>
/// Any of the three listed authentication schemes admits a caller. Access to each camera is then
/// narrowed per endpoint by FilterActorByPermission with a specific permission.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class CameraActionsService : SydeRo
{
    /// <summary>
    /// Holds live recording-server connections keyed by tenant and integrator id. A missing entry
    /// is treated as the recording server being offline.
    /// </summary>
    private readonly IRecordingSessionStore _recordingSessionStore;
    /// <summary>
    /// Maps an integrator type to its action set. Preset endpoints treat a null result as "not
    /// supported by this integrator".
    /// </summary>
    private readonly ICameraActionFactory _cameraActionFactory;
    /// <summary>
    /// Supplies the date format pattern for snapshot download file names, based on the admin's date
    /// and 24-hour settings.
    /// </summary>
    private readonly IDateString _dateString;
    private readonly ILogger<CameraActionsService> _logger;
    
    /// <summary>
    /// Tenant, database, linking, activity and privilege services go to the base class, which
    /// provides GetDb, GetAdminSession and the error helpers used below.
    /// </summary>
    public CameraActionsService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IRecordingSessionStore recordingSessionStore, ICameraActionFactory cameraActionFactory, IDateString dateString, ILogger<CameraActionsService> logger) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _recordingSessionStore = recordingSessionStore;
        _cameraActionFactory = cameraActionFactory;
        _dateString = dateString;
        _logger = logger;
    }

    [HttpGet("/api/Cameras/{CameraId}/Snapshot")]
    public async Task<IActionResult> RetrieveSnapshot([FromRoute] int cameraId, [FromQuery] int? profileId,
        [FromQuery] DateTime? time, [FromQuery] bool download)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // CameraIntegrator is included because its type picks the action set and its TimeZone sets
        // the default snapshot time.
        var camera =
            await db.AllCameras.FilterSoftDeleted().Include(e => e.CameraIntegrator)
                .FilterActorByPermission(session, Permissions.View_Cameras)
                .FirstOrDefaultAsync(e => e.Id == cameraId);
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        if (profileId.HasValue)
        {
            // A given profile must belong to this camera. When no profile is given, 0 is sent to
            // the integrator instead.
            if (!await db.CameraProfiles.AnyAsync(e =>
                    e.Id == profileId.Value && e.CameraId == camera.Id))
                return ReturnNotFoundError(nameof(profileId), profileId);
        }
        else
            profileId = 0;

        var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
        if (actions == null)
            return await ReturnValidationError(cameraId, new ValidationResult($"Snapshot is not supported by {camera.CameraIntegrator.IntegratorType}"));
        var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(camera.CameraIntegrator.TimeZone);
        // With no time given, the current moment is expressed in the integrator's time zone. For
        // example, 12:00 UTC with a UTC-5 zone gives 07:00, which is also the time shown in the
        // download name.
        DateTime finalTime = time ?? TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timezone);

        var camId = camera.Id;
        // Child cameras share their parent's stream, so the recording side is addressed by the
        // parent id. All database checks above still use the child's own id.
        if (camera is LocalCamera { ParentCameraId: not null })
            camId = ((LocalCamera) camera).ParentCameraId.Value;
        
        var res = await actions.GetSnapshot(session.TenantId, camera.CameraIntegratorId, camId, finalTime, profileId, AnalyticsType.None);

        // A null result is reported as the recording server being offline.
        if (res == null)
            return await ReturnValidationError(Validation.RecordingServerOffline);

        // The snapshot arrives as base64 text and is decoded to PNG bytes. A download names the
        // file after the camera and the formatted time, for example "Lobby-<formatted time>.png".
        if (download)
            return new FileContentResult(Convert.FromBase64String(res.Snapshot), "image/png")
            {
                FileDownloadName = $"{camera.Name}-{finalTime.ToString(_dateString.GetTitleDateFormatString(session.DateFormat, session.MilitaryTime))}.png"
            };

        return File(Convert.FromBase64String(res.Snapshot), "image/png");
    }

    [HttpPost("/api/Camera/{CameraId}/GotoPreset/{PresetId}")]
    public async Task<IActionResult> GotoPreset([FromRoute] int cameraId, [FromRoute] string presetId, [FromQuery] int? profileId)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        var camera =
            await db.AllCameras.FilterSoftDeleted().Include(e => e.PTZPresets)
                .FilterActorByPermission(session, Permissions.Control_Camera_PTZ)
                .FirstOrDefaultAsync(e => e.Id == cameraId);
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        // The route's presetId is matched against SourceId, the token the integrator issued, not
        // against the preset's database Id as in the update and remove endpoints.
        var preset = camera.PTZPresets.FirstOrDefault(e => e.SourceId == presetId);
        if (preset == null)
            return ReturnNotFoundError(nameof(presetId), presetId);

        var camId = camera.Id;
        if (camera is LocalCamera {ParentCameraId: not null} local)
            camId = local.ParentCameraId.Value;

        // Only a concrete RecordingSession is used here. Any other session type falls through to
        // the offline error.
        if (_recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var iSession)
            && iSession is RecordingSession recordingSession)
        {
            // Profile precedence is the query profileId, then the preset's own profile, then 0.
            // The query profileId is not checked against the camera.
            return AsActionResult(await recordingSession.Connection.GotoPreset(camId, profileId ?? (preset.CameraProfileId ?? 0), preset.SourceId));
        }
        return await ReturnValidationError(Validation.RecordingServerOffline);
    }
    
    [HttpPost("/api/Cameras/{CameraId}/Presets")]
    public async Task<IActionResult> AddPreset([FromRoute] int cameraId, [FromBody] AddPresetRequest request)
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();

        ActionResult actionResult = null;

        // Invalid request bodies return the error built by ValidateModelState before any database
        // lookup.
        if(!ValidateModelState(out actionResult))
            return actionResult;

        var camera = await db.AllCameras.FilterSoftDeleted().Include(e => e.PTZPresets).Include(e => e.CameraIntegrator)
            .FilterActorByPermission(session, Permissions.Manage_Camera_Presets)
            .FirstOrDefaultAsync(e => e.Id == cameraId);

        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        // Unlike the snapshot check, this one also skips soft-deleted profiles.
        if (request.ProfileId is not null &&
            !await db.CameraProfiles.FilterSoftDeleted().AnyAsync(e => e.Id == request.ProfileId.Value && e.CameraId == camera.Id))
            return ReturnNotFoundError(nameof(request.ProfileId), request.ProfileId);

        var integrationActions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);

        if(integrationActions == null)
            return await ReturnValidationError(request, new ValidationResult($"Add Preset is not supported by {camera.CameraIntegrator.IntegratorType}"));

        var camId = camera.Id;
        if (camera is LocalCamera local &&
            local.ParentCameraId.HasValue)
            camId = local.ParentCameraId.Value;
        
        // The preset is created on the integrator first. Its returned token becomes SourceId,
        // which GotoPreset, UpdatePreset and RemovePreset later use to address the preset on the
        // integrator.
        string presetToken = await integrationActions.AddPreset(session.TenantId, camera.CameraIntegratorId, camId, request.Name, request.ProfileId);

        // Without a token nothing is saved, so no database preset exists that the integrator
        // cannot address.
        if(string.IsNullOrEmpty(presetToken))
            return await ReturnValidationError(request, new ValidationResult("Integrator did not return a token for the preset"));

        var preset = new CameraPreset()
        {
            CreatedOn = DateTime.UtcNow,
            LastUpdated = DateTime.UtcNow,
            CameraId = cameraId,
            Name = request.Name,
            SourceId = presetToken
        };
        // CameraProfileId stays unset when no profile was sent. GotoPreset then falls back to
        // profile 0 for it.
        if (request.ProfileId != null)
            preset.CameraProfileId = request.ProfileId.Value;
        
        camera.PTZPresets.Add(preset);
        
        await db.SaveChangesAsync();
        // preset.Id is read after SaveChangesAsync, which is when the database-generated key gets
        // filled in.
        return Ok(new AddPresetResponse()
        {
            Id = preset.Id,
            SourceId = preset.SourceId
        });
    }

    [HttpGet("/api/Cameras/{CameraId}/ExportVideo")]
    public async Task<IActionResult> ExportVideo([FromRoute] int cameraId, 
        [FromQuery] int? profileId, [FromQuery] DateTime startTime, [FromQuery] DateTime stopTime,
        [FromQuery] bool includeTimestamp)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        _logger.LogDebug("Start ExportVideo");
        // Only LocalCameras are queried, so other camera kinds return not-found here. The later
        // casts to Camera reach Id and CameraIntegratorId through the base type.
        var camera = await db.LocalCameras.FilterSoftDeleted().Include(e => e.Profiles).Include(e => e.CameraIntegrator)
            .FilterActorByPermission(session, Permissions.View_Cameras)
            .FirstOrDefaultAsync(e => e.Id == cameraId);

        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);
        
        if (profileId.HasValue)
        {
            if (!camera.Profiles.Any(e => e.Id == profileId.Value))
                return ReturnNotFoundError(nameof(profileId), profileId);
        }
        else
            profileId = 0;

        var camId = ((Camera)camera).Id;
        // The pattern `{ } local` only tests for non-null, which the earlier null check already
        // ensures. The ParentCameraId test decides the id.
        if (camera is { } local
            && local.ParentCameraId is not null)
            camId = local.ParentCameraId.Value;
        
        if (_recordingSessionStore.TryGetSession(session.TenantId, ((Camera)camera).CameraIntegratorId, out var iSession)
            && iSession is RecordingSession recordingSession)
        {
            // The transfer is keyed by a fresh Guid. That Id is sent with the export command, so
            // the incoming video can be matched back to this request. CameraId keeps the route id,
            // while the command uses the parent-resolved camId.
            var transfer = new RecordingTransfer()
            {
                Id = Guid.NewGuid(),
                CameraId = cameraId,
                ProfileId = profileId.Value,
                StartTime = startTime,
                StopTime = stopTime,
                OnStream = new TaskCompletionSource<Stream>()
            };

            // The transfer is registered before the command is sent, so it is already known when
            // the video starts to arrive.
            recordingSession.TryAddTransfer(transfer);
            
            _logger.LogDebug($"Sending Recording Req");
            var getResult = await recordingSession.Connection.ExportVideo(
                camId, profileId.Value,
                transfer.Id, transfer.StartTime, transfer.StopTime, includeTimestamp);

            _logger.LogDebug("Result: {0}", getResult?.Result);
            // Anything but a Success result, including a null reply, ends the request with the
            // result in the message. For a null reply the message ends after "Failed to export
            // video: ".
            if(getResult is not {Result: CommandResult.Success})
                return await ReturnValidationError("Failed to export video: " + getResult?.Result);

            _logger.LogDebug($"Wait for transfer");
            // The request stays open until something else completes OnStream with the video
            // stream.
            var stream = await transfer.OnStream.Task;
            
            _logger.LogDebug($"Got transfer");
            // The copy to the response runs when the result is executed, not here. The stream is
            // copied as received, under the fixed name export.mp4.
            return new FileCallbackResult(new MediaTypeHeaderValue("video/mp4"), async (outputStream,_) =>
            {
                await stream.CopyToAsync(outputStream);
            }){FileDownloadName = "export.mp4"};
        }
        return await ReturnValidationError(Validation.RecordingServerOffline);;
    }

    [HttpPost("/api/Camera/{CameraId}/MovePTZ")]
    public async Task<IActionResult> MovePTZ([FromRoute] int cameraId, [FromQuery] int? profileId,
        [FromQuery] float x, [FromQuery] float y, [FromQuery] float z)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        var camera =
            await db.LocalCameras.FilterSoftDeleted().Include(e => e.Profiles)
                .FilterActorByPermission(session, Permissions.Control_Camera_PTZ)
                .FirstOrDefaultAsync(e => e.Id == cameraId);
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        if (profileId.HasValue)
        {
            if (!camera.Profiles.Any(e => e.Id == profileId.Value))
                return ReturnNotFoundError(nameof(profileId), profileId);
        }
        else
        {
            // With no profile given, the first profile with a non-empty PTZToken is used. A camera
            // with no such profile returns not-found with a null profileId.
            profileId = camera.Profiles.FirstOrDefault(e => !string.IsNullOrEmpty(e.PTZToken))?.Id;
            if(!profileId.HasValue)
                return ReturnNotFoundError(nameof(profileId), profileId);
        }


        var camId = ((Camera)camera).Id;
        if (camera is { } local 
            && local.ParentCameraId is not null)
            camId = local.ParentCameraId.Value;
        
        if (_recordingSessionStore.TryGetSession(session.TenantId, ((Camera)camera).CameraIntegratorId, out var iSession)
            && iSession is RecordingSession recordingSession)
        {
            // All three values at zero means stop. For example, x=0, y=0, z=0 calls StopPTZ. Any
            // non-zero value, such as x=0.5, y=0, z=0, starts ContinuousMove with the values as
            // given.
            if(x == 0 && y == 0 && z == 0)
                return AsActionResult(await recordingSession.Connection.StopPTZ(camId, profileId.Value));
            
            return AsActionResult(await recordingSession.Connection.ContinuousMove(camId, profileId.Value, x, y, z));
        }
        return await ReturnValidationError(Validation.RecordingServerOffline);;
    }
    
    [HttpPost("/api/RecordingServers/{Id}/DiscoverCameras")]
    public async Task<IActionResult> DiscoverCameras([FromRoute] int id)
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();
        
        // The permission here is CameraIntegratorManagement, applied to the recording server
        // itself rather than to a camera.
        var server = await db.RecordingServers.FilterSoftDeleted().Include(e => e.DiscoveryCredentials)
            .FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == id);

        if (server == null)
            return ReturnNotFoundError(nameof(id), id);

        // The server's own Id goes in the slot where other endpoints pass a camera's
        // CameraIntegratorId. Any session type is accepted, not only RecordingSession.
        if (_recordingSessionStore.TryGetSession(session.TenantId, server.Id, out var recSession))
        {
            // Ok is returned once the discovery call completes. Its outcome is not inspected.
            await recSession.Connection.DiscoverCameras();
            return Ok();
        }

        return await ReturnValidationError(Validation.RecordingServerOffline);;
    }
    
    [HttpPost("/api/Cameras/{CameraId}/Resync")]
    public async Task<IActionResult> ResyncCamera([FromRoute] int cameraId)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        // Resync, reboot and factory reset all require CameraIntegratorManagement on the camera
        // rather than a camera-control permission.
        var camera = await db.AllCameras.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == cameraId);
        
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        var camId = camera.Id;
        if (camera is LocalCamera {ParentCameraId: not null} local)
            camId = local.ParentCameraId.Value;
        
        if (_recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var recSession))
        {
            // The connection's reply is passed to AsActionResult, which turns it into the HTTP
            // response.
            return AsActionResult(await recSession.Connection.ResyncCamera(camId));
        }
        return await ReturnValidationError(Validation.RecordingServerOffline);;
    }
    
    [HttpPost("/api/Cameras/{CameraId}/Reboot")]
    public async Task<IActionResult> RebootCamera([FromRoute] int cameraId)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        var camera = await db.AllCameras.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == cameraId);
        
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        var camId = camera.Id;
        if (camera is LocalCamera {ParentCameraId: not null} local)
            camId = local.ParentCameraId.Value;
        
        if (_recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var recSession))
        {
            // The reboot is sent to the parent-resolved id, so a child camera's request restarts
            // its parent device.
            return AsActionResult(await recSession.Connection.RebootCamera(camId));
        }
        return await ReturnValidationError(Validation.RecordingServerOffline);;
    }
    
    [HttpPost("/api/Cameras/{CameraId}/FactoryReset")]
    public async Task<IActionResult> FactoryResetCamera([FromRoute] int cameraId, [FromQuery] bool hardReset = false)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        // Same lookup and id resolution as resync and reboot. Only the command and the hardReset
        // flag differ.
        var camera = await db.AllCameras.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == cameraId);
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        var camId = camera.Id;
        if (camera is LocalCamera {ParentCameraId: not null} local)
            camId = local.ParentCameraId.Value;
        
        if (_recordingSessionStore.TryGetSession(session.TenantId, camera.CameraIntegratorId, out var recSession))
        {
            // hardReset defaults to false when the query omits it and is forwarded unchanged.
            return AsActionResult(await recSession.Connection.FactoryResetCamera(camId, hardReset));
        }
        return await ReturnValidationError(Validation.RecordingServerOffline);;
    }
    
    [HttpDelete("/api/Cameras/{CameraId}/Presets/{PresetId}")]
    public async Task<IActionResult> RemovePreset([FromRoute] int cameraId, [FromRoute] int presetId, [FromQuery] int? profileId)
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();

        ActionResult resultAction = null;

        if (!ValidateModelState(out resultAction))
            return resultAction;

        var camera = await db.AllCameras.FilterSoftDeleted().Include(e => e.PTZPresets).Include(e => e.CameraIntegrator)
            .FilterActorByPermission(session, Permissions.Manage_Camera_Presets)
            .FirstOrDefaultAsync(e => e.Id == cameraId);
        
        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);
        
        // Unlike GotoPreset, presets here are found by database Id. The stored SourceId token is
        // what gets sent to the integrator.
        var preset = camera.PTZPresets.FirstOrDefault(e => e.Id == presetId);
        
        if(preset == null)
            return ReturnNotFoundError(nameof(presetId), presetId);

        var integrationActions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
        
        if(integrationActions == null)
            return await ReturnValidationError(cameraId, new ValidationResult($"Remove Preset is not supported by {camera.CameraIntegrator.IntegratorType}"));

        var camId = camera.Id;
        if (camera is LocalCamera localCamera &&
            localCamera.ParentCameraId.HasValue)
            camId = localCamera.ParentCameraId.Value;
        
        // The integrator removes the preset before the row is deleted. If that call throws, the
        // database row stays. The query profileId is forwarded without being checked against the
        // camera.
        await integrationActions.RemovePreset(session.TenantId, camera.CameraIntegratorId, camId, preset.SourceId, profileId);

        db.Remove(preset);
        await db.SaveChangesAsync();

        // The Id is read from the removed entity object after saving. Its value stays available in
        // memory.
        return Ok(new GenericDeleteResponse()
        {
            Id = preset.Id
        });
    }
    
    [HttpPut("/api/Cameras/{CameraId}/Presets/{PresetId}")]
    public async Task<IActionResult> UpdatePreset([FromRoute] int cameraId, [FromRoute] int presetId, [FromBody] AddPresetRequest request)
    {
        var session = await GetAdminSession();
        await using var db = await GetDb();

        ActionResult actionResult = null;

        if(!ValidateModelState(out actionResult))
            return actionResult;

        var camera = await db.AllCameras.FilterSoftDeleted().Include(e => e.PTZPresets).Include(e => e.CameraIntegrator)
            .FilterActorByPermission(session, Permissions.Manage_Camera_Presets)
            .FirstOrDefaultAsync(e => e.Id == cameraId);

        if (camera == null)
            return ReturnNotFoundError(nameof(cameraId), cameraId);

        var preset = camera.PTZPresets.FirstOrDefault(e => e.Id == presetId);

        if(preset == null)
            return ReturnNotFoundError(nameof(presetId), presetId);

        // The update reuses AddPresetRequest, so the same model validation applies to the new name
        // and profile.
        var integrationActions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);

        if(integrationActions == null)
            return await ReturnValidationError(request, new ValidationResult($"Update Preset is not supported by {camera.CameraIntegrator.IntegratorType}"));

        var camId = camera.Id;
        if (camera is LocalCamera localCamera &&
            localCamera.ParentCameraId.HasValue)
            camId = localCamera.ParentCameraId.Value;
        
        // The integrator is updated before the database. The request's ProfileId is sent to the
        // integrator but is not stored on the preset row.
        await integrationActions.UpdatePreset(session.TenantId, camera.CameraIntegratorId, camId, preset.SourceId, request.Name, request.ProfileId);

        preset.Name = request.Name;
        preset.LastUpdated = DateTime.UtcNow;

        var result = new GenericUpdateResponse();
        result.Id = preset.Id;

        // Changes holds the count SaveChangesAsync reports. For this single modified preset it is
        // normally 1.
        result.Changes = await db.SaveChangesAsync();
        return Ok(result);
    }

}
