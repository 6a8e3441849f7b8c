/*
 * Serves intercom forward lists over HTTP: a paged, permission-filtered listing, a single fetch
 * with its numbers, and an update that rewrites a list and its numbers. The update loads the list
 * with its numbers and its apartments' intercom integrations, binds the request properties,
 * reconciles numbers by Id (update, add, delete), then runs ValidateForwardList before anything is
 * saved. ValidateForwardList checks the strategy rules, ring durations and duplicates, and that
 * each number names exactly one target, looking up administrators, users and groups under the
 * caller's permissions. After saving, each distinct recording server with a live session gets a
 * new config token and the updated list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.ModelBinder;
using ProtectorNet.Intercoms.Abstract;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    /// <summary>
    /// The scheme list is comma separated, so a request authenticated by any one of the three
    /// schemes is accepted.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class ForwardListService : SydeRo
    {
        /// <summary>
        /// The first five dependencies go to the base class; only the recording session store is
        /// kept here, for pushing saved lists to recording servers.
        /// </summary>
        public ForwardListService(
            IMultiTenantConfigurationManager mtfConfig,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            ProtectorNet.Cameras.Abstract.Recording.IRecordingSessionStore recordingSessionStore)
            :
            base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _recordingSessionStore = recordingSessionStore;
        }

        private readonly ProtectorNet.Cameras.Abstract.Recording.IRecordingSessionStore _recordingSessionStore;

        /// <summary>
        /// Both routes reach this method; on the plain route permission binds as null, so only the
        /// default privilege check applies.
        /// </summary>
        [HttpGet("/api/ForwardLists")]
        [HttpGet("/api/ForwardLists/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<ForwardList>>> QueryForwardLists(
            [FromQuery] GenericPagedRequest<ForwardList> request,
            [FromRoute] Permissions? permission,
            CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            // The context is disposed when the method returns, so the paged query must be fully
            // run inside DefaultPagedResponse.
            using var db = await GetDb();

            var query = db.ForwardLists
                .FilterSoftDeleted()
                .FilterActorByPermission(
                    session, 
                    e => e.PartitionId, // the first paramemter is the property to filter tenants by (normal scope)
                    e => e.Id,          // the second paramemter is the property to filter global privileges by
                    Permissions.View_Forward_Lists, // this specifies which privilege to use to check if session is authorized to access ALL entities in staff context
                    permission)                  // this specifies which privilege to use as override for normal context (only applies if not null)
                .OptionalFilter(request.Filter);

            // When the request gives no ordering, results are sorted by Extension ascending (the
            // column behind the unmapped Name).
            var response = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(ForwardList.Extension)));
            return Ok(response);
        }

        [HttpGet("/api/ForwardLists/{id}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<ForwardList>>> FindForwardList([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Numbers are included so the returned list carries its entries; reading uses
            // ManageSecurityEvents, while the update below requires ManageForwardLists.
            var result = await db.ForwardLists
                .Include(e => e.Numbers)
                .FilterSoftDeleted()
                .FilterActorByPermission(
                    session,
                    e => e.PartitionId, // the first paramemter is the property to filter tenants by (normal scope)
                    e => e.Id,          // the second paramemter is the property to filter global privileges by
                    Permissions.View_Forward_Lists, // this specifies which privilege to use to check if session is authorized to access ALL entities in staff context
                    null)
                .FirstOrDefaultAsync(e => e.Id == id, ct);
            // A null result covers a missing id, a soft-deleted list and a list the session may
            // not see; all three give the same not-found response.
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<ForwardList>(result));
        }

        [HttpPut("/api/ForwardLists/{id}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<IActionResult> UpdateForwardList([FromRoute] int id, [FromBody] UpdateForwardListNumbersRequest request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // The Apartments, Intercom and Integration includes are needed later to find the
            // recording servers. Without them those navigations would not be loaded when the
            // server ids are read after saving.
            var result = await db.ForwardLists
                .Include(e => e.Numbers)
                .Include(e => e.Apartments)
                .ThenInclude(e => e.Intercom)
                .ThenInclude(e => e.Integration)
                .FilterSoftDeleted()
                .FilterActorByPermission(
                    session,
                    e => e.PartitionId, // the first paramemter is the property to filter tenants by (normal scope)
                    e => e.Id,          // the second paramemter is the property to filter global privileges by
                    Permissions.Edit_Forward_Lists, // this specifies which privilege to use to check if session is authorized to access ALL entities in staff context
                    null)
                .FirstOrDefaultAsync(e => e.Id == id);
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

        
            // Request properties are bound onto the tracked entity first, so Validate checks the
            // merged state. Validate fills LastValidationResults, which the error response then
            // reports.
            await result.Bind(request.Properties, db);

            if(!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // The timestamp is in UTC and is only saved if every later check passes.
            result.LastUpdated = DateTime.UtcNow;

            // Update existing & add new numbers
            foreach (var num in request.Numbers)
            {
                // Entries are matched by Id. A request entry whose Id matches no existing number
                // becomes a new row, and its Id is not copied onto that row.
                var existing = num.Id == 0 ? null : result.Numbers.FirstOrDefault(e => e.Id == num.Id);
                if (existing == null)
                {
                    result.Numbers.Add(new ForwardListNumber
                    {
                        Sequence = num.Sequence,
                        Number = num.Number,
                        AdministratorId = num.AdministratorId,
                        SecurityGroupId = num.SecurityGroupId,
                        UserId = num.UserId,
                        RingDuration = num.RingDuration
                    });
                }
                else
                {
                    existing.Number = num.Number;
                    existing.Sequence = num.Sequence;
                    existing.AdministratorId = num.AdministratorId;
                    existing.UserId = num.UserId;
                    existing.SecurityGroupId = num.SecurityGroupId;
                    existing.RingDuration = num.RingDuration;
                }
                
            }
            // Remove numbers which are not included in request
            var removed = result.Numbers.Where(e => !request.Numbers.Any(f => f.Id == e.Id)).ToList();
            // Existing numbers left out of the request are marked Deleted in the change tracker and
            // dropped from Numbers; the rows are removed when SaveChangesAsync runs.
            foreach (var num in removed)
            {
                db.Entry(num).State = EntityState.Deleted;
                result.Numbers.Remove(num);
            }

            // Validate forwarding configuration (strategy vs amount of numbers)
            var validation = await ValidateForwardList(db, session, result);
            if (validation != null)
                return validation;

            // It is given db before the save, so anything it adds to the context is written by the
            // same SaveChangesAsync call.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            var changeCount = await db.SaveChangesAsync();
            Guid? configId = default;
            // Modify proper recording sessions
            foreach (var recordingServerId in result.Apartments.Select(e => e.Intercom.Integration.RecordingServerId).Distinct())
            {
                // Servers with no session for this tenant, or whose session is not a
                // RecordingSession, are skipped.
                if (_recordingSessionStore.TryGetSession(session.TenantId, recordingServerId, out var iSession) &&
                    iSession is ProtectorNet.Cameras.Recording.RecordingSession recordingSession)
                {
                    // Each matched session gets its own new Guid, so with several servers the
                    // response carries only the last one; it stays null when none matched.
                    configId = Guid.NewGuid();
                    // The token is registered under the caller's user name before the config is
                    // updated with the same id.
                    recordingSession.AddConfigToken(session.UserName, configId.Value);
                    recordingSession.Config.Update(configId.Value, result);
                }
            }

            return Ok(new CameraIntegrationService.CameraConfigResponse() { Id = result.Id, ConfigId = configId });

        }

        /// <summary>
        /// Returns null when the list is valid, otherwise the first error found. It is static, so
        /// it builds errors through BaseController's static helpers and takes the context and
        /// session as arguments.
        /// </summary>
        public static async Task<ActionResult> ValidateForwardList(MainDatabaseContext db, IAdminSession session, ForwardList forwardList)
        {
            // List-level checks come first: a parallel list needs a non-zero overall RingDuration.
            if (forwardList.ForwardStrategy == ForwardStrategy.Parallel && forwardList.RingDuration == 0)
                return await BaseController.ReturnValidationError(null,
                    new ValidationResult($"{nameof(forwardList.RingDuration)} must be set when {nameof(forwardList.ForwardStrategy)} is {nameof(ForwardStrategy.Parallel)}", 
                    new[] { nameof(forwardList.RingDuration) }));
            // If Numbers is null, the lifted comparison null < 2 is false, so a null list passes
            // here and is rejected by the next check.
            if (forwardList.ForwardStrategy == ForwardStrategy.Parallel && forwardList.Numbers?.Count < 2)
                return await BaseController.ReturnValidationError(null,
                    new ValidationResult($"Parallel strategy requires at least two recipients.", new[] { nameof(forwardList.RingDuration) }));

            // Any strategy needs at least one entry; a null and an empty list get the same error.
            if (forwardList.Numbers == null || forwardList.Numbers.Count == 0)
                return await BaseController.ReturnValidationError(null,
                    new ValidationResult($"One or more forward list numbers must be specified."));
      
            // Check ring durations and duplicates of each number
            foreach (var number in forwardList.Numbers)
            {
                // Counts how many of the four targets (phone number, administrator, user, security
                // group) this entry sets; the checks at the end require exactly one.
                var countWithoutEntity = 0;
                // An empty string counts as no phone number, so it neither triggers checks nor
                // adds to the count.
                if (!string.IsNullOrEmpty(number.Number))
                {
                    if (forwardList.ForwardStrategy == ForwardStrategy.Sequential && number.RingDuration <= 0)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"Number {number.Number} is missing Ring Duration."));

                    // The count includes the entry itself, so a value greater than one means
                    // another entry has the same number. Duplicates are only rejected for the
                    // parallel strategy; a serial list may repeat a number.
                    if (forwardList.ForwardStrategy == ForwardStrategy.Parallel && forwardList.Numbers.Where(e => e.Number == number.Number).Count() > 1)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"Number {number.Number} is duplicated."));
                    countWithoutEntity++;
                }
                if (number.AdministratorId.HasValue)
                {
                    // The administrator must exist, not be soft-deleted and be visible to the
                    // session under ManageAdmins; otherwise a not-found error names
                    // AdministratorId.
                    var admin = await db.Administrators
                        .FilterSoftDeleted()
                        .FilterGlobalByPermission(session, Permissions.View_Administrators)
                        .FirstOrDefaultAsync(e => e.Id == number.AdministratorId.Value);
                    if (admin == null)
                        return BaseController.ReturnNotFoundError(nameof(number.AdministratorId), number.AdministratorId.Value);

                    // Under the serial strategy each target needs its own positive ring duration;
                    // zero or a negative value is rejected.
                    if (forwardList.ForwardStrategy == ForwardStrategy.Sequential && number.RingDuration <= 0)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"Admin {admin.Name} is missing Ring Duration."));

                    if (forwardList.ForwardStrategy == ForwardStrategy.Parallel && forwardList.Numbers.Where(e => e.AdministratorId.HasValue && e.AdministratorId.Value == admin.Id).Count() > 1)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"Admin {admin.Name} is duplicated."));
                    countWithoutEntity++;
                }

                if (number.UserId.HasValue)
                {
                    // Starts from partitions that are not soft-deleted, flattens them to
                    // membership rows, filters those by the caller's ManageUsers scope using
                    // partition and user ids, then projects to users and drops soft-deleted ones.
                    var user = await db.Partitions
                        .FilterSoftDeleted()
                        .Include(e => e.Users).ThenInclude(e => e.User).ThenInclude(e => e.Partitions)
                        .SelectMany(a => a.Users)
                        .Include(e => e.User).ThenInclude(e => e.Cards)
                        .FilterActorByPermission(
                            session,
                            e => e.PartitionId,
                            e => e.UserId,
                            Permissions.View_Users,
                            null)
                        .Select(a => a.User)
                        .FilterSoftDeleted()
                        .FirstOrDefaultAsync(e => e.Id == number.UserId.Value);
                    // A user outside every partition the caller may manage is reported as not
                    // found, the same as a missing id.
                    if (user == null)
                        return BaseController.ReturnNotFoundError(nameof(number.UserId), number.UserId.Value);

                    if (forwardList.ForwardStrategy == ForwardStrategy.Sequential && number.RingDuration <= 0)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"User {user.Name} is missing Ring Duration."));

                    if (forwardList.ForwardStrategy == ForwardStrategy.Parallel && forwardList.Numbers.Where(e => e.UserId.HasValue && e.UserId.Value == user.Id).Count() > 1)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"User {user.Name} is duplicated."));
                    countWithoutEntity++;
                }

                if (number.SecurityGroupId.HasValue)
                {
                    // Security groups are checked like administrators, but under the
                    // ManageSecurityGroups privilege.
                    var securityGroup = await db.SecurityGroups
                        .FilterSoftDeleted()
                        .FilterGlobalByPermission(session, Permissions.View_SecurityGroups)
                        .FirstOrDefaultAsync(e => e.Id == number.SecurityGroupId.Value);
                    if (securityGroup == null)
                        return BaseController.ReturnNotFoundError(nameof(number.SecurityGroupId), number.SecurityGroupId.Value);

                    if (forwardList.ForwardStrategy == ForwardStrategy.Sequential && number.RingDuration <= 0)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"Security Group {securityGroup.Name} is missing Ring Duration."));

                    if (forwardList.ForwardStrategy == ForwardStrategy.Parallel && forwardList.Numbers.Where(e => e.SecurityGroupId.HasValue && e.SecurityGroupId.Value == securityGroup.Id).Count() > 1)
                        return await BaseController.ReturnValidationError(null,
                            new ValidationResult($"Security group {securityGroup.Name} is duplicated."));
                    countWithoutEntity++;
                }

                // Each number must specify exactly one number or entity
                if (countWithoutEntity == 0)
                    return await BaseController.ReturnValidationError("One or more forward list numbers specify no number or entity");
                // For example, an entry with both a phone number and an AdministratorId reaches a
                // count of 2 and is rejected, while one with neither stays at 0 and fails the
                // check above.
                if (countWithoutEntity > 1)
                    return await BaseController.ReturnValidationError("One or more forward list numbers specify more than one number or entity");
            }

            // Null tells the caller that every check passed.
            return null;
        }
    }
}
