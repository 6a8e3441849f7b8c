/*
 * Serves, refreshes, lists, measures and purges camera and intercom snapshot images for the
 * caller's tenant. Each action opens the tenant database with GetDb, resolves the admin session,
 * restricts rows by permission or partition, and reads or writes image bytes through the snapshot
 * storage, keyed by tenant id and a SnapshotKey. Camera thumbnails are cached. The GET serves the
 * cached copy and, on a miss, fetches a live image through the integrator's camera actions and
 * stores it, while the PUT always refetches and overwrites. Notification snapshots are keyed by
 * the notification UniqueId plus a camera or intercom id. Every action disposes the database in a
 * finally block.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db.VMS;
using ProtectorNet.Storage.Snapshots;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.AdminActivity;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService;

/// <summary>
/// Requests must authenticate with one of the three listed schemes.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class CameraSnapshotService : SydeRo
{
    /// <summary>
    /// Holds snapshot image bytes per tenant and SnapshotKey; the actions below treat a null read
    /// as no stored image.
    /// </summary>
    private readonly ISnapshotStorage _snapshotStorage;
    /// <summary>
    /// Used only to report the tenant's effective byte limit in GetSnapshotUsage.
    /// </summary>
    private readonly ISnapshotQuota _snapshotQuota;
    private readonly IDateString _dateString;
    /// <summary>
    /// Maps a camera integrator type to its camera actions; the actions below treat a null result
    /// as not found.
    /// </summary>
    private readonly ICameraActionFactory _cameraActionFactory;

    public CameraSnapshotService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ILinkingManager linkingManager,
        ITenantDatabaseLocator dbLocator,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache, ISnapshotStorage snapshotStorage, ISnapshotQuota snapshotQuota, IDateString dateString, ICameraActionFactory cameraActionFactory) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _snapshotStorage = snapshotStorage;
        _snapshotQuota = snapshotQuota;
        _dateString = dateString;
        _cameraActionFactory = cameraActionFactory;
    }

    [HttpGet("/api/Cameras/{cameraId}/Snapshot/Saved")]
    public async Task<IActionResult> GetSavedCameraSnapshot([FromRoute] int cameraId, CancellationToken ct = default)
    {
        var db = await GetDb();
        try
        {
            var session = await GetAdminSession();
            // CameraIntegrator is loaded because its type and Id drive the live fetch on a cache
            // miss. A camera the admin may not view yields 404, the same as a missing one.
            var camera = await db.AllCameras.Include(e => e.CameraIntegrator).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Cameras).FirstOrDefaultAsync(e => e.Id == cameraId, ct);
            if (camera == null) return ReturnNotFoundError(nameof(cameraId), cameraId);
            var bytes = await _snapshotStorage.ReadAsync(session.TenantId, SnapshotKey.ForCameraThumbnail(camera.Id), ct);
            if (bytes == null)
            {
                var camId = camera.Id;
                int? profileId = null;
                // For a local camera the live image comes from its parent camera when one is set,
                // using its primary profile, but it is still cached under the local camera's own
                // Id. For example, local camera 12 with parent 5 is fetched from 5 and cached
                // under the thumbnail key for 12.
                if (camera is LocalCamera localCam)
                {
                    // A local camera without a serial number is never fetched live and returns
                    // 404.
                    if (string.IsNullOrEmpty(camera.SerialNumber)) return ReturnNotFoundError(nameof(cameraId), cameraId);
                    camId = localCam.ParentCameraId ?? camera.Id;
                    profileId = localCam.PrimaryProfileId;
                }
                var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
                if (actions == null) return ReturnNotFoundError(nameof(cameraId), cameraId);
                var res = await actions.GetSnapshot(session.TenantId, camera.CameraIntegrator.Id, camId, null, profileId, AnalyticsType.None);
                if (res == null) return ReturnNotFoundError(nameof(cameraId), cameraId);
                // The integrator returns base64 text. An empty string decodes to a zero-length
                // array, and malformed text throws a FormatException.
                bytes = Convert.FromBase64String(res.Snapshot);
                // An empty image is not cached, so the next request tries the live fetch again.
                // The empty bytes are still returned below.
                if (bytes.Length != 0) await _snapshotStorage.SaveAsync(session.TenantId, SnapshotKey.ForCameraThumbnail(camera.Id), bytes);
            }
            // The content type is always image/png, whatever format the bytes hold.
            return File(bytes, "image/png");
        }
        finally { if (db != null) db.Dispose(); }
    }

    [HttpPut("/api/Cameras/{cameraId}/Snapshot/Saved")]
    public async Task<IActionResult> UpdateSavedCameraSnapshot([FromRoute] int cameraId)
    {
        var db = await GetDb();
        try
        {
            var session = await GetAdminSession();
            // Only LocalCameras are queried, so any other kind of camera gets 404 here.
            var camera = await db.LocalCameras.Include(e => e.CameraIntegrator).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Cameras).FirstOrDefaultAsync(e => e.Id == cameraId);
            if (camera == null) return ReturnNotFoundError(nameof(cameraId), cameraId);
            var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
            if (actions == null) return ReturnNotFoundError(nameof(cameraId), cameraId);
            // Uses the same parent and primary-profile mapping as the GET, but without the serial
            // number check.
            var snapshot = await actions.GetSnapshot(session.TenantId, camera.CameraIntegrator.Id, camera.ParentCameraId ?? camera.Id, null, camera.PrimaryProfileId, AnalyticsType.None);
            if (snapshot == null) return ReturnNotFoundError(nameof(cameraId), cameraId);
            // The length check keeps an empty fetch from overwriting the cached thumbnail, which
            // then stays as it was.
            if (snapshot.Snapshot.Length > 0) await _snapshotStorage.SaveAsync(session.TenantId, SnapshotKey.ForCameraThumbnail(camera.Id), Convert.FromBase64String(snapshot.Snapshot));
            return Ok(new GenericUpdateResponse
            {
                Id = camera.Id,
                Changes = 1
            });
        }
        finally { if (db != null) db.Dispose(); }
    }

    [HttpGet("/api/Reports/{notificationId}/Snapshots")]
    public async Task<IActionResult> GetNotificationSnapshots([FromRoute] string notificationId, [FromQuery] int? cameraId, [FromQuery] int? intercomId,
        CancellationToken ct = default)
    {
        var db = await GetDb();
        try
        {
            var session = await GetAdminSession();
            var partitions = await session.GetPartitions();
            // Loads every path from a notification to its cameras (door, elevator, direct camera)
            // and its intercom, limited to the session's partitions.
            IQueryable<StoredNotification> query = db.StoredNotifications
                .Include(e => e.CameraNotification).ThenInclude(e => e.Camera)
                .Include(e => e.DoorNotification).ThenInclude(e=>e.Door).ThenInclude(e=>e.Associations).ThenInclude(e=>e.Camera)
                .Include(e => e.ElevatorNotification).ThenInclude(e=>e.Elevator).ThenInclude(e=>e.Associations).ThenInclude(e=>e.Camera)
                .Include(e => e.IntercomNotification).ThenInclude(e=>e.Intercom).ThenInclude(e=>e.Integration)
                .Where(e => partitions.Contains(e.PartitionId));

            // Guid parsing is tried first, so "42" falls through to the numeric Id 42, while any
            // Guid-shaped text is matched against UniqueId.
            if (Guid.TryParse(notificationId, out var uniqueId)) query = query.Where(e => e.UniqueId == uniqueId);
            else if (long.TryParse(notificationId, out var id)) query = query.Where(e => e.Id == id);
            else return await ReturnValidationError("NotificationId must be a Guid or long");

            var notification = await query.FirstOrDefaultAsync(ct);
            if (notification == null) return ReturnNotFoundError(nameof(notificationId), notificationId);
            // Only one source supplies cameras. Door associations win over elevator ones, which
            // win over the notification's single camera. That single camera is wrapped in a new
            // CameraAssociation so one loop handles all three cases.
            var associations = new List<CameraAssociation>();
            if (notification.DoorNotification?.Door?.Associations?.Count > 0)
                associations.AddRange(notification.DoorNotification.Door.Associations);
            else if (notification.ElevatorNotification?.Elevator?.Associations?.Count > 0)
                associations.AddRange(notification.ElevatorNotification.Elevator.Associations);
            else if (notification.CameraNotification?.Camera != null) associations.Add(new CameraAssociation {Camera = notification.CameraNotification.Camera, CameraId = notification.CameraNotification.CameraId});

            // Metadata rows for the notification are loaded once and matched in memory per camera
            // or intercom.
            var snapshotDetails = await db.CameraSnapshots.Include(e => e.Metadata)
                .Where(e => e.NotificationId == notification.UniqueId).ToListAsync();

            var results = new List<SnapshotResponse>();
            foreach (var association in associations)
            {
                if (cameraId.HasValue && association.CameraId != cameraId.Value) continue;
                var data = await _snapshotStorage.ReadAsync(session.TenantId,
                    SnapshotKey.ForNotificationCamera(notification.UniqueId, association.Camera.Id), ct);
                // Cameras with no stored image are left out of the results without error.
                if (data == null)
                {
                    continue;
                }

                results.Add(new SnapshotResponse
                {
                    Type = PermissionActor.Camera,
                    CameraId = association.Camera.Id,
                    CameraName = association.Camera.Name,
                    Snapshot = $"data:image/png;base64,{Convert.ToBase64String(data)}",
                    Metadata = snapshotDetails.Where(e => e.CameraId == association.CameraId).Select(e => e.Metadata).FirstOrDefault()
                });
                // With cameraId given, the first matching camera that has stored data is returned
                // as a PNG download named from the camera name and the notification's local time
                // in the session's date format. Any list built so far is discarded. If nothing
                // matches, execution continues to the intercom and the list.
                if (cameraId.HasValue)
                    return new FileContentResult(data, "image/png")
                        {
                            FileDownloadName = association.Camera.Name + "-" +
                                               notification.LocalTime.ToString(
                                                   _dateString.GetTitleDateFormatString(session.DateFormat,
                                                       session.MilitaryTime)) + ".png"
                        };
            }
            // The intercom is considered whether or not cameraId was given, and is skipped only
            // when intercomId names a different intercom.
            if (notification.IntercomNotification != null && (!intercomId.HasValue || notification.IntercomNotification.Intercom.Id == intercomId.Value))
            {
                var intercom = notification.IntercomNotification.Intercom;
                var data = await _snapshotStorage.ReadAsync(session.TenantId,
                    SnapshotKey.ForNotificationIntercom(notification.UniqueId, intercom.Id), ct);
                if (data != null)
                {
                    // For intercom entries the CameraId and CameraName fields carry the intercom's
                    // id and name. Type tells the two kinds apart.
                    results.Add(new SnapshotResponse
                    {
                        Type = PermissionActor.Intercom,
                        CameraId = intercom.Id,
                        CameraName = intercom.Name,
                        Snapshot = $"data:image/png;base64,{Convert.ToBase64String(data)}",
                        Metadata = snapshotDetails.Where(e => e.IntercomId == intercom.Id).Select(e => e.Metadata).FirstOrDefault()
                    });
                    if (intercomId.HasValue)
                        return new FileContentResult(data, "image/png")
                        {
                            FileDownloadName = intercom.Name + "-" +
                                               notification.LocalTime.ToString(
                                                   _dateString.GetTitleDateFormatString(session.DateFormat, session.MilitaryTime)) + ".png"
                        };
                }
            }

            // May be an empty list when no stored images exist or none match the filters.
            return Ok(new GenericListResponse<SnapshotResponse>(results));
        }
        finally { if (db != null) db.Dispose(); }
    }
    
    [HttpGet("/api/RecordingServers/{recordingServerId}/SnapshotStats")]
    public async Task<IActionResult> QuerySnapshotStats([FromRoute] int recordingServerId)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        try
        {
            // A server the admin cannot view with View_Camera_Systems yields 404.
            var server = await db.RecordingServers.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Camera_Systems).FirstOrDefaultAsync(e => e.Id == recordingServerId);
            if (server == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

            // Compares the server's Id with each camera's CameraIntegratorId and skips deleted
            // cameras and intercom rows. It then groups per camera, giving row count and summed
            // Size, largest first. The Key is non-null because of the CameraId filter.
            var stats = await db.CameraSnapshots.Where(e => e.Camera.DeletedOn == null && e.Camera.CameraIntegratorId == server.Id && e.CameraId != null)
                .GroupBy(e => e.CameraId)
                .Select(e => new SnapshotStats
                {
                    CameraId = e.Key!.Value,
                    CameraName = e.First().Camera.Name,
                    Total = e.Count(),
                    Size = e.Sum(f => f.Size)
                }).OrderByDescending(e => e.Size).ToListAsync();

            return Ok(new GenericListResponse<SnapshotStats>(stats));
        }
        finally { if (db != null) db.Dispose(); }
    }

    /// <summary>
    /// Gets current snapshot storage usage and limit for the tenant.
    /// </summary>
    /// <returns>Usage and limit in bytes.</returns>
    [HttpGet("/api/Snapshots/Usage")]
    [RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<SnapshotUsageResponse>> GetSnapshotUsage(CancellationToken cancellationToken)
    {
        var db = await GetDb();
        try
        {
            var session = await GetAdminSession();
            // Takes the first customer row in the tenant database. The session's CustomerId only
            // appears in the not-found error.
            var customer = await db.Customers.FirstOrDefaultAsync(cancellationToken);
            if (customer == null) return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);

            // Used bytes and count are two separate queries over every snapshot row in the tenant
            // database, not per partition.
            var response = new SnapshotUsageResponse
            {
                UsedBytes = await db.CameraSnapshots.SumAsync(e => e.Size, cancellationToken),
                LimitBytes = _snapshotQuota.GetEffectiveLimit(customer),
                Count = await db.CameraSnapshots.CountAsync(cancellationToken)
            };
            return Ok(response);
        }
        finally { if (db != null) db.Dispose(); }
    }

    /// <summary>
    /// Deletes snapshots of cameras and intercoms. Query parameters are optional and any combination
    /// of <c>cameraId</c>, <c>intercomId</c> and <c>olderThan</c> can be used.
    /// </summary>
    /// <returns>The number of snapshot rows removed.</returns>
    [HttpDelete("/api/Snapshots")]
    [RequiresAccessToAnyPartition(Permissions.Delete_Camera_Systems)]
    [ProducesResponseType(200)]
    public async Task<ActionResult<GenericUpdateResponse>> PurgeSnapshots([FromQuery] int? cameraId, [FromQuery] int? intercomId,
        [FromQuery] DateTime? olderThan)
    {
        var db = await GetDb();
        try
        {
            // Filters combine with AND. With no query parameters every snapshot row is selected.
            IQueryable<CameraSnapshot> query = db.CameraSnapshots.AsQueryable();
            if (cameraId.HasValue) query = query.Where(e => e.CameraId == cameraId.Value);
            if (intercomId.HasValue) query = query.Where(e => e.IntercomId == intercomId.Value);
            if (olderThan.HasValue) query = query.Where(e => e.Time < olderThan.Value);

            var session = await GetAdminSession();
            // Only the fields needed to build storage keys and delete rows are loaded.
            var snapshots = await query.Select(e => new {e.Id, e.NotificationId, e.CameraId, e.IntercomId}).ToListAsync();
            foreach (var snapshot in snapshots)
            {
                // A row with an IntercomId uses the intercom key, and any other row uses the
                // camera key. Both are keyed by the notification.
                var key = snapshot.IntercomId.HasValue
                    ? SnapshotKey.ForNotificationIntercom(snapshot.NotificationId, snapshot.IntercomId)
                    : SnapshotKey.ForNotificationCamera(snapshot.NotificationId, snapshot.CameraId);
                // Stored images are deleted one at a time, before any database rows.
                await _snapshotStorage.DeleteAsync(session.TenantId, key);
            }

            var ids = snapshots.Select(e => e.Id).ToList();
            // Metadata rows that reference the selected snapshots are removed before the snapshot
            // rows they point to. ExecuteDeleteAsync runs in the database at once, outside the
            // change tracker.
            await db.CameraSnapshotMetadata.Where(e => e.SnapshotId.HasValue && ids.Contains(e.SnapshotId.Value))
                .ExecuteDeleteAsync();

            // The number of rows deleted here is reported both in the response and in the activity
            // entry.
            var removed = await db.CameraSnapshots.Where(e => ids.Contains(e.Id)).ExecuteDeleteAsync();
            var customer = await db.Customers.FirstAsync(e => e.Id == session.CustomerId);
            _adminActivityFactory.Create(db, customer, ActivityType.PurgedSnapshots, removed.ToString());
            // Both deletes have already run, so this persists only what the activity Create call
            // left pending on the context.
            await db.SaveChangesAsync();
            // Id is 0 because the purge covers many rows rather than one entity.
            return Ok(new GenericUpdateResponse {Id = 0, Changes = removed});
        }
        finally { if (db != null) db.Dispose(); }
    }
}
