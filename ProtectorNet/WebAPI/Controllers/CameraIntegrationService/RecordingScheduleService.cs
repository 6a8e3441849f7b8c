/*
 * Serves the recording-schedule endpoints. Each endpoint opens a tenant database context, loads
 * the caller's admin session, and narrows queries to rows that are not soft-deleted and that the
 * session holds the required permission for. Writes stamp LastUpdated, add an admin-activity
 * record to the same context and save once. Time-span endpoints store each span as a minute offset
 * from a fixed reference day. After saving, new spans are pushed to any live recording session
 * whose integrator serves a camera profile that uses the schedule.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.Cameras.Abstract.Recording;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ModelBinder;
using System.Reflection;
using System.Linq.Expressions;
using ProtectorNet.Cameras.Recording;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    /// <summary>
    /// Callers must authenticate with one of the listed schemes, and the routes respond only while
    /// the communication-engine feature flag is on.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.RecordingServer)]
    public class RecordingScheduleService : SydeRo
    {
        /// <summary>
        /// Live recording sessions, looked up by tenant and camera integrator id; only the
        /// time-span update uses them.
        /// </summary>
        private readonly IRecordingSessionStore _recordingSessionStore;

        public RecordingScheduleService(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IRecordingSessionStore recordingSessionStore)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _recordingSessionStore = recordingSessionStore;
        }

        /// <summary>
        /// The plain route has no Permission segment, so permission is null there and only the View
        /// check applies.
        /// </summary>
        [HttpGet("/api/RecordingSchedules")]
        [HttpGet("/api/RecordingSchedules/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<RecordingSchedule>>> QueryRecordingSchedules([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<RecordingSchedule> request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // FilterActorByPermission always requires View and also applies the optional route
            // permission; OptionalFilter then narrows by the request's filter, if any.
            var query = db.RecordingSchedules.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Recording_Schedules, permission).OptionalFilter(request.Filter);
            // Name ascending is passed as the default ordering; time spans are not loaded for list
            // results.
            var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(RecordingSchedule.Name)));
            return new OkObjectResult(result);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Recording_Schedules)]
        [HttpGet("/api/RecordingSchedules/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<RecordingSchedule>>> FindRecordingSchedule([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // TimeSpans are included so the single-record response carries the weekly spans that
            // the list endpoint omits.
            var query = await db.RecordingSchedules
                .Include(e => e.TimeSpans)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FilterActorByPermission(session, Permissions.View_Recording_Schedules)
                .FirstOrDefaultAsync(ct);
            // A record hidden by permissions gets the same 404 as one that does not exist.
            if (query == null) return ReturnNotFoundError(nameof(id), id);
            return new OkObjectResult(new GenericFindResponse<RecordingSchedule>(query));
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Recording_Schedules)]
        [HttpPut("/api/RecordingSchedules/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateRecordingSchedule([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.RecordingSchedules
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Recording_Schedules)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();
            if (result == null) return ReturnNotFoundError(nameof(id), id);

            result.LastUpdated = DateTime.UtcNow;

            // Only the properties named in the request are bound onto the tracked entity; a Name
            // change also runs ValidateUniqueName as a custom check.
            await ModelBinder.ModelBinder.Bind(
                result,
                request.Properties,
                db,
                ModelBinderCustomCheck<RecordingSchedule, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // On failure the method returns before SaveChangesAsync, so the bound changes are
            // never written.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // The activity entry joins the same context, so it is saved in the same
            // SaveChangesAsync as the update.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);
            int changes = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, changes));
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Recording_Schedules)]
        [HttpPut("/api/RecordingSchedules/{Id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateRecordingScheduleSpans([FromRoute] int id, [FromBody] UpdateRecordingTimeSpans request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.RecordingSchedules
                .Include(e => e.TimeSpans)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Recording_Schedules)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();
            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // The span set is replaced, not merged: every stored span is marked for removal and
            // the collection emptied. An empty request list leaves the schedule with no spans.
            foreach (var span in result.TimeSpans)
                db.RecordingTimeSpans.Remove(span);
            result.TimeSpans.Clear();
            foreach (var span in request.TimeSpans)
                result.TimeSpans.Add(new RecordingTimeSpan
                {
                    DayOfWeek = span.DayOfWeek,
                    StartTime = new DateTime(2022, 1, 1).AddMinutes(span.StartTime),
                    StopTime = new DateTime(2022, 1, 1).AddMinutes(span.StopTime),
                    TimeSpanState = span.Mode
                });

            result.LastUpdated = DateTime.UtcNow;

            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Updated);
            // The new spans are saved before any live session is updated.
            int changes = await db.SaveChangesAsync();

            // Collects the integrator id of each camera whose non-deleted profile uses this
            // schedule. Several profiles on one integrator give repeated ids, so the same session
            // can be updated more than once.
            var servers = await db.LocalCameras.SelectMany(e => e.Profiles).FilterSoftDeleted().Where(e => e.ScheduleId == result.Id).Select(e => e.Camera.CameraIntegratorId).ToListAsync();
            foreach (int server in servers)
            {
                // Integrators with no session stored for this tenant, or with a session that is
                // not a RecordingSession, are skipped without error.
                if (_recordingSessionStore.TryGetSession(session.TenantId, server, out var iSession) && iSession is RecordingSession recordingSession)
                {
                    // Each pushed update gets a fresh configuration id.
                    Guid configId = Guid.NewGuid();
                    recordingSession.Config.Update(configId, result);
                }
            }
            // The response reports the change count from the first save, not this second one.
            await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse(id, changes));
        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Recording_Schedules)]
        [HttpDelete("/api/RecordingSchedules/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteRecordingSchedule([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.RecordingSchedules
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Delete_Recording_Schedules)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();
            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // Builds one label per non-deleted profile on a non-deleted camera that references the
            // schedule; profile "Night" on camera "Lobby" becomes "Night (Lobby)".
            var inUse = await db.LocalCameras
                .FilterSoftDeleted()
                .SelectMany(e => e.Profiles)
                .FilterSoftDeleted()
                .Where(e => e.ScheduleId == result.Id)
                .Select(e => e.Name + " (" + e.Camera.Name + ")")
                .ToListAsync();
            // Deletion is refused while any profile uses the schedule, and the message lists every
            // such profile.
            if (inUse.Count > 0)
                return await ReturnValidationError(id, new ValidationResult($"Recording schedule is in use by the following camera profiles and cannot be deleted: {string.Join(", ", inUse)}"));

            // The row is kept but flagged as deleted, so the FilterSoftDeleted queries elsewhere
            // stop returning it.
            result.DoSoftDelete();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return Ok(new GenericDeleteResponse(id));
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Recording_Schedules)]
        [HttpPost("/api/RecordingSchedules")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddRecordingSchedule([FromBody] AddRecordingSchedule request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            ActionResult result = null;
            // ValidateModelState fills result through the out parameter when the request body
            // fails model validation.
            if (!ValidateModelState(out result))
                return result;
            // Every partition listed must pass the Create-permission partition check before any
            // record is built.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Recording_Schedules))
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

            var list = new List<RecordingSchedule>();
            // One separate schedule with the same name, description and spans is created in each
            // requested partition.
            foreach (int partId in request.PartitionIds)
            {
                // The comparison ignores case, so "Weekdays" conflicts with an existing "weekdays"
                // in the same partition. A conflict in a later partition returns before saving, so
                // schedules built for earlier partitions are not written either.
                if (db.RecordingSchedules.FilterSoftDeleted().Any(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.NameInUse, new string[] { nameof(request.Name) }));

                var record = new RecordingSchedule()
                {
                    Name = request.Name,
                    Description = request.Description,
                    CreatedOn = DateTime.UtcNow,
                    LastUpdated = DateTime.UtcNow,
                    PartitionId = partId,
                    TimeSpans = request.TimeSpans.Select(e => new RecordingTimeSpan
                    {
                        DayOfWeek = e.DayOfWeek,
                        StartTime = new DateTime(2022, 1, 1).AddMinutes(e.StartTime),
                        StopTime = new DateTime(2022, 1, 1).AddMinutes(e.StopTime),
                        TimeSpanState = e.Mode
                    }).ToList()
                };
                db.RecordingSchedules.Add(record);
                list.Add(record);
                _adminActivityFactory.Create(db, record, ActivityType.Added);
            }
            // All new schedules, their spans and activity entries are written in a single save.
            await db.SaveChangesAsync();
            // Ids are read from the tracked records after the save, when the database has assigned
            // them.
            return new OkObjectResult(new GenericMultiAddResponse { Ids = list.Select(e => e.Id) });
        }

        /// <summary>
        /// Runs as the binder's custom check for Name, where value is the incoming new name.
        /// Non-string values pass. Only non-deleted schedules in the record's own partition are
        /// compared, so other partitions may reuse the name.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, RecordingSchedule record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();
                // Both sides are lowered, so the match ignores case just as it does on create.
                bool conflicts = await db.RecordingSchedules.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(record.Name) });
            }
            return ValidationResult.Success;
        }
    }
}
