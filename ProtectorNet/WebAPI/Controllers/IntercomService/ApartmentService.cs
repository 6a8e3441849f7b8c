/*
 * Exposes HTTP endpoints to list, create, read, update and soft-delete apartments, and to link
 * apartments to intercoms and users. Each action opens an admin session and a tenant database
 * context, scopes every query through the soft-delete and permission filters, validates, records
 * an admin activity, saves, and disposes the context in a finally block. Create, update, delete
 * and the intercom link changes then push the saved entities to any connected recording session.
 * The session is found by tenant and recording server id, and the change is tagged with one fresh
 * config id per request. That id comes back as ConfigId and stays null when no matching session is
 * connected.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Cameras.Abstract.Recording;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    /// <summary>
    /// Every action is reachable only while the intercom vendor feature flag is enabled and the
    /// caller authenticates through one of the three listed schemes.
    /// </summary>
    [FeatureGate(VendorFeatureFlags.Intercom)]
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class ApartmentService : SydeRo
    {
        /// <summary>
        /// Holds the live recording sessions, keyed by tenant and recording server id, that config
        /// changes are pushed to after each save.
        /// </summary>
        private readonly IRecordingSessionStore _recordingSessionStore;

        /// <summary>
        /// The first five dependencies go to the base controller, which supplies the session,
        /// database, activity and validation helpers used below; only the recording session store
        /// is kept here.
        /// </summary>
        public ApartmentService(
            IMultiTenantConfigurationManager mtfConfig,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IRecordingSessionStore recordingSessionStore)
            : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _recordingSessionStore = recordingSessionStore;
        }

        /// <summary>
        /// One action serves all six routes, and each route supplies at most one of the optional
        /// route values, which then narrows the result.
        /// </summary>
        [HttpGet("/api/Apartments")]
        [HttpGet("/api/Apartments/ByPrivilege/{permission}")]
        [HttpGet("/api/Partitions/{partitionId}/Apartments")]
        [HttpGet("/api/RecordingServers/{recordingServerId}/Apartments")]
        [HttpGet("/api/Intercoms/{intercomId}/Apartments")]
        [HttpGet("/api/Sites/{siteId}/Apartments")]
        public async Task<ActionResult<GenericPagedResponse<Apartment>>> QueryApartments([FromQuery] GenericPagedRequest<Apartment> request, [FromRoute] int? partitionId, [FromRoute] int? recordingServerId, [FromRoute] int? intercomId, [FromRoute] Permissions? permission, [FromRoute] int? siteId, CancellationToken ct = default)
        {
            // The session is needed before querying because every query is scoped by its
            // permissions.
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // Builds an unexecuted query that drops soft-deleted rows, keeps apartments in
                // partitions where the admin has any of View, Update or Delete (optionally
                // narrowed by the route permission), and applies the request's filter.
                var list = db.Apartments
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Apartments, permission).OptionalFilter(request.Filter);

                // The route filters below only add Where clauses to the same query, so nothing
                // runs against the database until the paged response is built.
                if (partitionId.HasValue)
                    list = list.Where(e => e.Site.PartitionId == partitionId.Value);

                // Keeps an apartment if any of its intercom assignments belongs to an integration
                // on the given recording server.
                if (recordingServerId.HasValue)
                    list = list.Where(e => e.Intercoms.Any(e => e.Intercom.Integration.RecordingServerId == recordingServerId.Value));

                if (intercomId.HasValue)
                    list = list.Where(e => e.Intercoms.Any(e => e.IntercomId == intercomId.Value));

                // Site filtering goes through the assigned intercoms' site, not the apartment's
                // own SiteId, so an apartment with no intercom at that site is not returned.
                if (siteId.HasValue)
                    list = list.Where(e => e.Intercoms.Any(f => f.Intercom.SiteId == siteId.Value));

                // Runs the query with paging and passes ascending Name as the default ordering.
                return Ok(await DefaultPagedResponse(list, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(Apartment.Name))));
            }
            finally
            {
                // The context is disposed on every path, including early returns and exceptions.
                db?.Dispose();
            }
        }

        [HttpPost("/api/Apartments")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse),400)]
        public async Task<ActionResult<CameraConfigResponse>> AddApartment([FromBody] AddApartmentRequest request)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // On invalid model state the helper supplies the error result that is returned as
                // is.
                ActionResult? validationError = null;
                if (!ValidateModelState(out validationError))
                    return validationError;

                // The site must exist, not be soft-deleted, and allow the admin to Assign;
                // otherwise the request fails as not found on SiteId.
                var site = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_User_Apartments).FirstOrDefaultAsync(e => e.Id == request.SiteId);
                if (site == null)
                    return ReturnNotFoundError(nameof(AddApartmentRequest.SiteId), request.SiteId);

                // Loads the requested intercoms with their integrations, limited to ones the admin
                // may Update or Delete. The integration is loaded because its type and recording
                // server id are used later.
                var intercoms = await db.Intercoms.Include(e => e.Integration).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Apartments).Where(e => request.Intercoms.Contains(e.Id)).ToListAsync();
                // A count mismatch means a requested id was missing, deleted or not permitted.
                // Duplicate ids also fail here: a request of [4, 4] returns one row, and 1 is not
                // 2.
                if (request.Intercoms.Count != intercoms.Count)
                    return await ReturnValidationError(request, new ValidationResult("One or more intercom specified do not exist", new List<string> { nameof(AddApartmentRequest.Intercoms) }));

                // An empty intercom list passes the count check above (0 equals 0), so it is
                // rejected separately.
                if (request.Intercoms.Count == 0)
                    return await ReturnValidationError(request, new ValidationResult("Apartment must be associated to at least one intercom", new List<string> { nameof(AddApartmentRequest.Intercoms) }));

                // The forward list needs at least one number; a missing list, missing numbers or
                // an empty collection are all rejected.
                if (request.ForwardList == null || request.ForwardList.Numbers == null || request.ForwardList.Numbers.Count == 0)
                    return await ReturnValidationError(request, new ValidationResult("At least one number must be assigned.", new List<string> { nameof(AddApartmentRequest.ForwardList) }));

                // The stricter unit, floor and uniqueness rules apply only if at least one
                // selected intercom uses the Axis integration.
                if (intercoms.Any(e => e.Integration.IntegrationType == IntercomIntegrationType.AxisIntercom))
                {
                    //Check Axis integration and check for duplicate apartments on same intercoms
                    if (!uint.TryParse(request.Unit, out var unitNumber) || unitNumber < 1 || unitNumber > 99)
                        return await ReturnValidationError(request, new ValidationResult("Unit value must be between 1 and 99."));

                    // Floors above 98 are rejected; for example, 98 passes and 99 fails.
                    if (request.Floor > 98)
                        return await ReturnValidationError(request, new ValidationResult("Floor value must be between 1 and 98."));

                    // Only the Axis intercoms among the selected ones take part in the duplicate
                    // check.
                    var intercomIds = intercoms.Where(e => e.Integration.IntegrationType == IntercomIntegrationType.AxisIntercom).Select(e => e.Id);
                    // Rejects the request when a non-deleted apartment with the same Unit and
                    // Floor strings is already assigned to any of those Axis intercoms.
                    var intercomAssignmentDuplicateCheck = await db.Apartments.FilterSoftDeleted().Where(e => e.Unit == request.Unit && e.Floor == request.Floor && e.Intercoms.Any(f => intercomIds.Contains(f.IntercomId))).AnyAsync();
                    if (intercomAssignmentDuplicateCheck)
                        return await ReturnValidationError(request, new ValidationResult("An apartment with the same floor and unit already exists on one or more of the intercoms."));
                }

                // Starts from the non-deleted partitions and flattens their user links. It keeps
                // links the admin may Assign or View, projects to non-deleted users, and keeps
                // only the requested user ids.
                var users = await db.Partitions.
                    FilterSoftDeleted().
                    Include(e => e.Users).
                    ThenInclude(e => e.User).
                    ThenInclude(e => e.Partitions).
                    SelectMany(e => e.Users).Include(e => e.User).
                    ThenInclude(e => e.Cards).
                    FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_User_Apartments).Select(e => e.User).FilterSoftDeleted().Where(e => request.Users.Contains(e.Id)).ToListAsync();
                // Every requested user must come back, so one missing, deleted or unpermitted id
                // fails the whole request.
                if (users.Count != request.Users.Count)
                    return await ReturnValidationError($"One or more users were not found or no permission to manage");


                // One forward list is built from the request, placed in the site's partition, and
                // carries the request's Extension. Each requested number is copied into a new
                // ForwardListNumber.
                var forwardList = new ForwardList()
                {
                    CreatedOn = DateTime.UtcNow,
                    LastUpdated = DateTime.UtcNow,
                    ForwardStrategy = request.ForwardList.ForwardStrategy,
                    RingDuration = request.ForwardList.RingDuration,
                    Extension = request.Extension,
                    PartitionId = site.PartitionId,
                    Numbers = request.ForwardList.Numbers.Select(e => new ForwardListNumber()
                    {
                        Sequence = e.Sequence,
                        RingDuration = e.RingDuration,
                        Number = e.Number,
                        AdministratorId = e.AdministratorId,
                        UserId = e.UserId,
                        SecurityGroupId = e.SecurityGroupId
                    }).ToList()
                };
                // The list is tracked before validation. If validation then fails, the early
                // return skips SaveChangesAsync and the disposed context discards it.
                db.ForwardLists.Add(forwardList);

                // A non-null result is an error response ready to return.
                var forwardListValidationFail = await ForwardListService.ValidateForwardList(db, session, forwardList);
                if (forwardListValidationFail != null)
                    return forwardListValidationFail;

                // Every intercom assignment of the new apartment points at the same forward list
                // instance, and the users are linked by id only.
                var apartment = new ProtectorNet.Db.Intercoms.Apartment()
                {
                    Name = request.Name,
                    Unit = request.Unit,
                    Floor = request.Floor,
                    SiteId = request.SiteId,
                    CreatedOn = DateTime.UtcNow,
                    LastUpdated = DateTime.UtcNow,
                    Users = request.Users.Select(e => new ApartmentUser() { UserId = e }).ToList(),
                    Intercoms = request.Intercoms.Select(e => new ApartmentAssignment
                    {
                        IntercomId = e,
                        ForwardList = forwardList
                    }).ToList()
                };
                db.Apartments.Add(apartment);

                // The activity entry is added to the same context, so it is saved in the same
                // SaveChangesAsync call as the apartment.
                _adminActivityFactory.Create(db, apartment, ActivityType.Added);

                // Saving first means apartment.Id holds the generated key when it is pushed and
                // returned, and nothing is pushed if the save throws.
                await db.SaveChangesAsync();

                //apply the config
                Guid? configId = null;
                //Update remote recording servers config
                foreach (int recordingServerId in intercoms.Select(e => e.Integration.RecordingServerId).Distinct())
                {
                    // Runs once per distinct recording server of the selected intercoms. Servers
                    // without a connected session of the concrete RecordingSession type are
                    // skipped.
                    if (_recordingSessionStore.TryGetSession(session.TenantId, recordingServerId, out IRecordingSession? iSession) && iSession is RecordingSession recordingSession)
                    {
                        // The config id is created lazily on the first connected session, and
                        // every later session in this request reuses it, so the response carries
                        // one ConfigId.
                        if (configId == null)
                        {
                            configId = Guid.NewGuid();
                            recordingSession.AddConfigToken(session.UserName, configId.Value);
                        }
                        // The forward list is pushed before the apartment whose assignments
                        // reference it.
                        recordingSession.Config.Add(configId.Value, forwardList);
                        recordingSession.Config.Add(configId.Value, apartment);
                    }
                }

                // ConfigId is null when none of the recording servers had a connected session.
                return Ok(new CameraConfigResponse
                {
                    Id = apartment.Id,
                    ConfigId = configId
                });
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/Apartments/{id}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<Apartment>>> FindApartment([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // Loads the apartment with its intercom assignments, user links and site, and only
                // if the admin holds View, Update or Delete on its partition.
                var result = await db.Apartments.Include(e => e.Intercoms).Include(e => e.Users).Include(e => e.Site).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Apartments).FirstOrDefaultAsync(e => e.Id == id, ct);

                if (result == null)
                    return ReturnNotFoundError(nameof(id), id);

                return Ok(new GenericFindResponse<Apartment>(result));
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/Users/{userId}/Apartments")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericListResponse<Apartment>>> FindUsersApartments([FromRoute] int userId)
        {
            // This action opens the context before the session, so the finally block covers a
            // failure while getting the session as well.
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                // Limits partitions to the session's customer, then finds the user through a
                // partition link the admin may Update, Delete or Assign. Apartment links are
                // loaded with their apartments.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(e => e.Users).Include(e => e.User).ThenInclude(e => e.Apartments).ThenInclude(e => e.Apartment).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_User_Apartments).Select(e => e.User).FilterSoftDeleted().Where(e => e.Id == userId).FirstOrDefaultAsync();
                
                if (user == null)
                    return ReturnNotFoundError(nameof(userId), userId);


                // The included apartments are not filtered for deletion by the query, so
                // soft-deleted ones are removed here in memory.
                return Ok(new GenericListResponse<Apartment>(user.Apartments.Where(e => !e.Apartment.Deleted).Select(e => e.Apartment)));
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpPut("/api/Apartments/{id}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<CameraConfigResponse>> UpdateApartment([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                ActionResult? validationError;
                if (!ValidateModelState(out validationError))
                    return validationError;

                // Loads intercoms down to their integration because the recording server ids are
                // needed for the push after saving.
                var apartment = await db.Apartments.Include(e => e.Intercoms).ThenInclude(e => e.Intercom).ThenInclude(e => e.Integration).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Apartments).FirstOrDefaultAsync(e => e.Id == id);
                if (apartment == null)
                    return ReturnNotFoundError(nameof(id), id);

                // The extension key is Floor followed by Unit padded to two digits, taken before
                // binding changes either value. Floor 3 with Unit "7" gives "307"; Floor 12 with
                // Unit "15" gives "1215".
                var hashBeforeUpdate = apartment.Floor.ToString() + apartment.Unit.PadLeft(2, '0');

                // Applies the named properties from the request onto the tracked apartment, so the
                // entity itself now holds the new values.
                await ModelBinder.ModelBinder.Bind(apartment, request.Properties, db);

                // On failure the bound changes are never saved, because the return skips
                // SaveChangesAsync and the context is disposed.
                if (!Validate(apartment))
                    return await ReturnValidationError(request, LastValidationResults.ToArray());


                apartment.LastUpdated = DateTime.UtcNow;


                _adminActivityFactory.Create(db, apartment, ActivityType.Updated);

                //Update forward lists
                var forwardList = new List<ForwardList>();
                // Forward list extensions are revisited only when Unit or Floor is among the
                // updated property names, compared case-insensitively.
                if (request.Properties.Any(e => e.Name.ToLower() == nameof(apartment.Unit).ToLower() || e.Name.ToLower() == nameof(apartment.Floor).ToLower()))
                {
                    // Same key layout as before the update, now built from the bound values.
                    var hash = apartment.Floor.ToString() + apartment.Unit.PadLeft(2, '0');
                    // Assignments whose intercom is soft-deleted are left alone.
                    foreach (var n in apartment.Intercoms.Where(e => !e.Intercom.Deleted))
                    {
                        var forwardListUpdate = await db.ForwardLists.
                            Include(e => e.Numbers).
                            FirstOrDefaultAsync(e => e.Id == n.ForwardListId);

                        // A missing forward list aborts the whole update, and none of the bound
                        // changes are saved.
                        if (forwardListUpdate == null)
                            return await ReturnValidationError($"Unable to update forward list {n.ForwardListId}");

                        //Update all extensions with old hash to new hash
                        if (forwardListUpdate.Extension == hash || forwardListUpdate.Extension != hashBeforeUpdate)
                            continue;

                        forwardListUpdate.Extension = hash;
                        // Collects the changed lists so they can be pushed to recording sessions
                        // after saving.
                        forwardList.Add(forwardListUpdate);
                    }
                }

                var changeCount = await db.SaveChangesAsync();

                //apply the config
                Guid? configId = null;
                //Update remote recording servers config
                foreach (int recordingServerId in apartment.Intercoms.Select(e => e.Intercom.Integration.RecordingServerId).Distinct())
                {
                    // Uses the same lazy single config id as creation, per distinct recording
                    // server of the apartment's intercoms, including deleted intercoms.
                    if (_recordingSessionStore.TryGetSession(session.TenantId, recordingServerId, out IRecordingSession? iSession) && iSession is RecordingSession recordingSession)
                    {
                        if (configId == null)
                        {
                            configId = Guid.NewGuid();
                            recordingSession.AddConfigToken(session.UserName, configId.Value);
                        }
                        // Pushes the updated apartment, then every changed forward list, to each
                        // connected session.
                        recordingSession.Config.Update(configId.Value, apartment);
                        foreach (var fl in forwardList)
                            recordingSession.Config.Update(configId.Value, fl);
                    }
                }

                return Ok(new CameraConfigResponse
                {
                    ConfigId = configId,
                    Id = apartment.Id
                });
            }
            finally
            {
                db?.Dispose();
            }

        }

        [HttpDelete("/api/Apartments/{id}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteApartment([FromRoute] int id)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // Loads each assignment's intercom integration and forward list, because both are
                // needed after saving to route and push the deletions.
                var result = await db.Apartments.Include(e => e.Intercoms).ThenInclude(e => e.Intercom).ThenInclude(e => e.Integration).Include(e => e.Intercoms).ThenInclude(e => e.ForwardList).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Delete_Apartments).FirstOrDefaultAsync(e => e.Id == id);

                if (result == null)
                    return ReturnNotFoundError(nameof(id), id);

                // The row is marked deleted rather than removed, so its assignments stay loaded
                // for the push below.
                result.DoSoftDelete();

                _adminActivityFactory.Create(db, result, ActivityType.Deleted);

                await db.SaveChangesAsync();

                Guid? configId = null;
                //Update remote recording servers config
                foreach (int recordingServerId in result.Intercoms.Select(e => e.Intercom.Integration.RecordingServerId).Distinct())
                {
                    // One config id is shared across all connected recording servers of this
                    // apartment.
                    if (_recordingSessionStore.TryGetSession(session.TenantId, recordingServerId, out IRecordingSession? iSession) && iSession is RecordingSession recordingSession)
                    {
                        if (configId == null)
                        {
                            configId = Guid.NewGuid();
                            recordingSession.AddConfigToken(session.UserName, configId.Value);
                        }
                        // The apartment is deleted on every connected session, but each forward
                        // list is deleted only on the session of the recording server its own
                        // intercom uses.
                        recordingSession.Config.Delete(configId.Value, result);
                        foreach (var forwardList in result.Intercoms.Where(e => e.Intercom.Integration.RecordingServerId == recordingServerId))
                        recordingSession.Config.Delete(configId.Value, forwardList.ForwardList);
                    }
                }

                // Returns the requested id, which matches the deleted apartment's id.
                return Ok(new GenericDeleteResponse
                {
                    Id = id
                });
            }
            finally
            {
                db?.Dispose();
            }
        }


        [HttpPut("/api/Apartments/{id}/Intercoms/{intercomId}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<CameraConfigResponse>> AddApartmentToIntercom([FromRoute] int id, [FromRoute] int intercomId, [FromBody] ApartmentAssignment request)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                ActionResult? validationError;
                if (!ValidateModelState(out validationError))
                    return validationError;

                // Includes the site for its partition. Intercoms are not included, so the
                // collection may be null and is created below.
                var apartment = await db.Apartments.Include(e => e.Site).Include(e => e.Users).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Apartments).FirstOrDefaultAsync(e => e.Id == id);
                if (apartment == null)
                    return ReturnNotFoundError(nameof(id), id);

                // View permission on the intercom is enough to link it; Update is checked on the
                // apartment instead.
                var intercom = await db.Intercoms.Include(e => e.Integration).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Apartments).FirstOrDefaultAsync(e => e.Id == intercomId);
                if (intercom == null)
                    return ReturnNotFoundError(nameof(intercomId), intercomId);

                var apartmentPartitionId = apartment.Site.PartitionId;
                // The forward list must be in the same partition as the apartment's site; one from
                // another partition is reported as not found.
                var forwardList = await db.ForwardLists.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == request.ForwardListId && e.PartitionId == apartmentPartitionId);
                if (forwardList == null)
                    return ReturnNotFoundError(nameof(ApartmentAssignment.ForwardListId), request.ForwardListId);

                if (apartment.Intercoms == null)
                    apartment.Intercoms = new List<ApartmentAssignment>();
                // The new assignment is attached by navigation properties, and EF fills the
                // foreign keys on save.
                apartment.Intercoms.Add(new ApartmentAssignment
                {
                    Apartment = apartment,
                    ForwardList = forwardList,
                    Intercom = intercom
                });

                // The activity is recorded against the intercom with the apartment as the related
                // entity.
                _adminActivityFactory.Create(db, intercom, ActivityType.AddedChildToTarget, apartment);
                await db.SaveChangesAsync();

                //apply the config
                Guid? configId = null;
                //Update remote recording servers config
                if (_recordingSessionStore.TryGetSession(session.TenantId, intercom.Integration.RecordingServerId, out IRecordingSession? iSession) && iSession is RecordingSession recordingSession)
                {
                    configId = Guid.NewGuid();
                    recordingSession.AddConfigToken(session.UserName, configId.Value);
                    recordingSession.Config.Add(configId.Value, apartment);
                }
                return Ok(new CameraConfigResponse
                {
                    Id = id,ConfigId = configId
                });
            }
            finally
            {
                db?.Dispose();
            }
        }


        [HttpPut("/api/Apartments/{id}/Users/{userId}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> AddUserToApartment([FromRoute] int id, [FromRoute] int userId)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // Requires View, Update or Delete on the apartment's partition, and includes the
                // site for the partition check below.
                var apartment = await db.Apartments.
                    Include(e => e.Site).
                    Include(e => e.Users).
                    FilterSoftDeleted().
                    FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Apartments).FirstOrDefaultAsync(e => e.Id == id);
                if (apartment == null)
                    return ReturnNotFoundError(nameof(id), id);

                // Finds the user through a partition link the admin may Assign or View, and loads
                // the user's partitions for the membership check.
                var user = await db.Partitions.FilterSoftDeleted().Include(e => e.Users).ThenInclude(e => e.User).ThenInclude(e => e.Partitions).SelectMany(e => e.Users).Include(e => e.User).ThenInclude(e => e.Cards).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_User_Apartments).Select(e => e.User).FilterSoftDeleted().Where(e => e.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                    return ReturnNotFoundError(nameof(userId), userId);

                // Adding a user who is already linked succeeds with zero changes, so repeated
                // calls are idempotent.
                if (apartment.Users.Any(e => e.UserId == user.Id))
                    return Ok(new GenericUpdateResponse { Id = apartment.Id, Changes = 0 });

                // The user must belong to the partition of the apartment's site.
                if (!user.Partitions.Any(e => e.PartitionId == apartment.Site.PartitionId))
                    return await ReturnValidationError("User {0} does not belong to the same partition as the apartment");


                // Only the join row is added, keyed by user id.
                apartment.Users.Add(new ApartmentUser
                {
                    UserId = user.Id
                });

                _adminActivityFactory.Create(db, apartment, ActivityType.AddedChildToTarget, user);
                apartment.LastUpdated = DateTime.UtcNow;

                // The reported change count is the number of rows SaveChangesAsync wrote,
                // including the activity entry.
                var changeCount = await db.SaveChangesAsync();

                return Ok(new GenericUpdateResponse
                {
                    Id = apartment.Id,
                    Changes = changeCount
                });
            }
            finally
            {
                db?.Dispose();
            }
        }


        [HttpDelete("/api/Apartments/{apartmentId}/Intercoms/{intercomId}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<CameraConfigResponse>> RemoveApartmentFromIntercom([FromRoute] int apartmentId, [FromRoute] int intercomId)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // Loads the intercom assignments so the link to remove can be found in memory.
                var apartment = await db.Apartments.Include(e => e.Intercoms).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Apartments).FirstOrDefaultAsync(e => e.Id == apartmentId);
                if (apartment == null)
                    return ReturnNotFoundError(nameof(apartmentId), apartmentId);

                // The intercom is loaded with its integration so its recording server can be
                // notified after saving.
                var intercom = await db.Intercoms.Include(e => e.Integration).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Apartments).FirstOrDefaultAsync(e => e.Id == intercomId);
                if (intercom == null)
                    return ReturnNotFoundError(nameof(intercomId), intercomId);

                // A missing link is treated as already removed and returns success without saving.
                var intercomAssoc = apartment.Intercoms.FirstOrDefault(e => e.IntercomId == intercom.Id);
                if (intercomAssoc == null)
                    return Ok(new GenericDeleteResponse
                    {
                        Id = apartmentId
                    }); //Already deleted

                // The link is removed in memory first so the remaining count can be checked.
                apartment.Intercoms.Remove(intercomAssoc);

                // Removing the last link is refused, and because SaveChangesAsync is never
                // reached, the in-memory removal is discarded with the context.
                if (apartment.Intercoms.Count == 0)
                    return await ReturnValidationError("An Apartment must be associated with at least one intercom.");


                // The activity is recorded against the intercom with the apartment as the related
                // entity.
                _adminActivityFactory.Create(db, intercom, ActivityType.RemovedChildFromTarget, apartment);

                await db.SaveChangesAsync();

                Guid? configId = null;
                //Update remote recording servers config
                if (_recordingSessionStore.TryGetSession(session.TenantId, intercom.Integration.RecordingServerId, out IRecordingSession? iSession) && iSession is RecordingSession recordingSession)
                {
                    configId = Guid.NewGuid();
                    recordingSession.AddConfigToken(session.UserName, configId.Value);
                    recordingSession.Config.Add(configId.Value, apartment);
                }

                return Ok(new CameraConfigResponse
                {
                    Id = apartmentId,
                    ConfigId = configId
                });
            }
            finally
            {
                db?.Dispose();
            }
        }


        [HttpDelete("/api/Apartments/{id}/Users/{userId}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> RemoveUsersFromApartment([FromRoute] int id, [FromRoute] int userId)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // Includes the user links so the one to remove is found without another query.
                var apartment = await db.Apartments.Include(e => e.Site).
                    Include(e => e.Users).
                    FilterSoftDeleted().
                    FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Apartments).FirstOrDefaultAsync(e => e.Id == id);
                if (apartment == null)
                    return ReturnNotFoundError(nameof(id), id);

                // Uses the same user lookup and permission scope as adding a user.
                var user = await db.Partitions.FilterSoftDeleted().Include(e => e.Users).ThenInclude(e => e.User).ThenInclude(e => e.Partitions).SelectMany(e => e.Users).Include(e => e.User).ThenInclude(e => e.Cards).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_User_Apartments).Select(e => e.User).FilterSoftDeleted().Where(e => e.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                    return ReturnNotFoundError(nameof(userId), userId);

                var apartmentUser = apartment.Users.FirstOrDefault(e => e.UserId == user.Id);

                // A user who is not linked returns success with zero changes.
                if (apartmentUser == null)
                    return Ok(new GenericUpdateResponse { Id = apartment.Id, Changes = 0 });

                // Removing from the tracked collection deletes the join row on save; the user
                // itself is untouched.
                apartment.Users.Remove(apartmentUser);

                _adminActivityFactory.Create(db, apartment, ActivityType.RemovedChildFromTarget, user);
                apartment.LastUpdated = DateTime.UtcNow;

                // The change count covers the removed link, the activity entry and the updated
                // apartment timestamp.
                var changeCount = await db.SaveChangesAsync();

                return Ok(new GenericUpdateResponse
                {
                    Id = apartment.Id,
                    Changes = changeCount
                });
            }
            finally
            {
                db?.Dispose();
            }
        }
    }
}
