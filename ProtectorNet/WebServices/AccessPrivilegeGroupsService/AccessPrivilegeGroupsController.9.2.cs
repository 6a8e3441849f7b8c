/*
 * Serves the paged group list, the per-group reader assignment list, assigning and removing
 * readers, and creating groups. Each action opens the database context and admin session, then
 * narrows every query by soft-delete and permission filters. An item the admin cannot see gets the
 * same not-found answer as one that does not exist. Activity records are created before the save,
 * so the log and the change are written together. ShouldUnselect reads the optional unselect query
 * value so the list can skip loading readers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Controller for managing access privilege groups
    /// </summary>
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// Get paged list of access privilege groups in hardware panel(s).
        /// </summary>
        /// <param name="request">Request body, populated by FromBody</param>
        [HttpPost("getPagedList")]
        [ApiDocs(Name = "AccessPrivilegeGroups-postPagedList", Description = "Get paged list of access privilege.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<GenericPagedResponse<Db.AccessPrivilegeGroup>>> GetPagedList(
            [FromBody] GenericPagedRequest<Db.AccessPrivilegeGroup> request,
            [FromQuery] string? unselect,
            CancellationToken ct
        )
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var userId = ClaimsReader.GetUserId();

            // ShouldUnselect returning true passes false to IncludeIf, so the reader collections
            // are not loaded. For example, unselect=["ReadersAssigned"] lowercases to
            // "readersassigned" and matches.
            IQueryable<Db.AccessPrivilegeGroup> var = db.AccessPrivilegeGroups.IncludeIf(!ShouldUnselect(unselect, "readersassigned"), c => c.ReadersAssigned).ThenInclude(a => a.Reader)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Db.Permissions.View);

            // Paging, sorting and filtering come from the request and run on the already filtered
            // query. As a result, soft-deleted groups and groups without View permission never
            // reach a page.
            GenericPagedResponse<Db.AccessPrivilegeGroup> result = await var.ApplyPagedRequest(request).ToPagedResponseAsync(cancellationToken: ct);

            return Ok<GenericPagedResponse<Db.AccessPrivilegeGroup>>(result);
        }

        /// <summary>
        /// Get the assignment of readers to privilege group (the mapping between readers and privilege group).
        /// </summary>
        /// <returns>200</returns>
        [HttpPost("{id}/getreaderassigment")]
        [ApiDocs(Name = "AccessPrivilegeGroups-getReaderAssigment", Description = "Get the assignment of readers to privilege group (the mapping between readers and privilege group).")]
        public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> GetReaderAssignmentPagedList(
            int id,
            [FromBody] GenericPagedRequest<ReaderAssignmentInfo> request,
            CancellationToken ct
        )
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Lock versions for the group are loaded into memory first. The projection below uses
            // them for every reader. The group id itself is never checked, so an unknown or hidden
            // id yields an empty page rather than not found.
            var versions = await db.APGEngageLockAssignments.Where(a => a.AccessPrivilageGroupId == id)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View)
                .ToListAsync(ct);

            // Only mappings with an assignment to this group are listed. Each reader's version is
            // the Version of its entry with the latest RevisionTime. For example, entries for
            // reader 5 with versions 3 and 4, where 4 is newer, give 4. A reader with no entry, or
            // a null version, shows 0.
            var var = db.ReaderTenantInfoMappings.Where(a => a.ReaderAssignments.Any(b => b.AccessPrivilageGroupId == id))
                .Select(a => new ReaderAssignmentInfo
                {
                    ReaderId = a.MainId,
                    ReaderName = a.MainReader.Name,
                    ReaderVersion = versions.Where(a2 => a2.ReaderId == a.MainId).OrderByDescending(a2 => a2.RevisionTime).Select(a2 => a2.Version).FirstOrDefault() ?? 0
                })
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View);

            GenericPagedResponse<ReaderAssignmentInfo> result = await var.ApplyPagedRequest(request).ToPagedResponseAsync(cancellationToken: ct);
            return Ok<GenericPagedResponse<ReaderAssignmentInfo>>(result);
        }

        /// <summary>
        /// Assign reader(s) to a privilege group
        /// </summary>
        /// <param name="id">Access privilege group Id</param>
        /// <param name="request">Request body, populated by FromBody</param>
        /// <returns>200</returns>
        [HttpPost("{id}/assignreader")]
        [ApiDocs(Name = "AccessPrivilegeGroups-postAssignReader", Description = "Assign reader(s) to a privilege group.")]
        public async Task<ActionResult<GenericUpdatePagedResponse<GenericIdNumberResult>>> AssignReaders(
            int id,
            [FromBody] GenericIdRequest[] request,
            CancellationToken ct
        )
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            Db.AccessPrivilegeGroup? accessGroup = await db.AccessPrivilegeGroups
                .Include(c => c.ReadersAssigned)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit)
                .FirstOrDefaultAsync(a => a.Id == id, ct);
            if (accessGroup == null)
                return ReturnNotFoundError("id", id);
            // Readers are matched on id and must sit in the group's own partition. A permitted
            // reader on a panel in another partition is therefore treated as not found.
            var readersIds = request.Select(a => a.Id);
            var readers = await db.Readers.Where(a => readersIds.Contains(a.Id) && a.ParentPanel.PartitionId == accessGroup.PartitionId)
                .FilterSoftDeleted()
                .FilterDoorReaderByPermission(session, Db.Permissions.AssignAccessPrivilegeGroup, Db.Permissions.Edit)
                .ToListAsync(ct);

            // The whole request is rejected before anything is added. For example, request ids
            // [1,2,3] with readers 1 and 3 found give notFound [2]. Repeated ids in the request
            // collapse, because the query returns each reader once.
            var notFound = request.Select(a => a.Id).Except(readers.Select(a => a.Id)).ToList();
            if (notFound.Count > 0)
            {
                return ReturnNotFoundError(notFound);
            }
            // Readers already linked to the group are skipped without error. Only new links get an
            // assignment and an activity record.
            var readersNotHaveAssignment = readers.Where(reader => !accessGroup.ReadersAssigned.Any(a => a.ReaderId == reader.Id)).ToList();
            var apgAssignment = new List<APGReaderAssignment>();
            foreach (var reader in readersNotHaveAssignment)
            {
                var assignment = new APGReaderAssignment()
                {
                    Reader = reader,
                    AccessPrivilegeGroup = accessGroup,
                };
                apgAssignment.Add(assignment);
                _adminActivityFactory.Create<AccessPrivilegeGroup, Reader>(db, accessGroup, ActivityType.AddReaderAccessPrivilegeGroup, reader);
            }
            db.APGReaderAssignments.AddRange(apgAssignment);
            // All new assignments and their activity records go through one save call.
            var result = await db.SaveChangesEngageLinkAsync(ct);
            // The response lists the newly linked reader ids. It also lists the remaining
            // requested ids, meaning those already assigned, each with a number of 0.
            return Ok(new GenericUpdatePagedResponse<GenericIdNumberResult>(result, readersNotHaveAssignment.Select(a => new GenericIdNumberResult(a.Id, 0)), request.Except(readersNotHaveAssignment.Select(a => new GenericIdRequest(a.Id))).Select(a => new GenericIdNumberResult(a.Id, 0)))
            {
                Results = readersNotHaveAssignment.Select(a => new GenericIdNumberResult(a.Id, 0))
            });

        }

        /// <summary>
        /// Remove a single reader from access privilege group
        /// </summary>
        /// <param name="id">Access privilege group Id</param>
        /// <param name="readerId">Reader Id</param>
        [HttpDelete("{id}/removesinglereader/{readerId}")]
        [ApiDocs(Name = "AccessPrivilegeGroups-deleteSingleReader", Description = "Remove a single reader from access privilege group.")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(GeneralErrorResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericUpdateResponse>> Remove(int id, int readerId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The Include chain down to ParentPanel is needed because the lookup below reads each
            // assigned reader's panel partition from memory.
            var accessGroup = await db.AccessPrivilegeGroups.Include(c => c.ReadersAssigned).ThenInclude(a => a.Reader).ThenInclude(r => r.ParentPanel).FilterActorByPermission(session, Db.Permissions.Edit).FilterSoftDeleted().FirstOrDefaultAsync(a => a.Id == id);
            if (accessGroup == null)
            {
                return ReturnNotFoundError("id", id);
            }
            // The reader must be on a door panel or wireless lock gateway of a live site and
            // panel. It must also be permitted for assigning groups, and be in the group's
            // partition.
            var reader = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(e => e is DoorPanel || e is SchlageGateway)
                .FilterSoftDeleted()
                .SelectMany(a => a.Readers)
                .FilterSoftDeleted()
                .FilterDoorReaderByPermission(session, Db.Permissions.AssignAccessPrivilegeGroup, Db.Permissions.Edit)
                .FirstOrDefaultAsync(a => a.Id == readerId && a.ParentPanel.PartitionId == accessGroup.PartitionId);
            if (reader == null)
            {
                return ReturnNotFoundError("readerId", readerId);
            }
            // This searches only the loaded assignments, so no further query runs.
            var assignedAccessPrivilegeGroup = accessGroup.ReadersAssigned.FirstOrDefault(a => a.ReaderId == readerId && a.Reader.ParentPanel.PartitionId == accessGroup.PartitionId);
            if (assignedAccessPrivilegeGroup == null)
            {
                // A visible reader that is not linked to the group is a no-op and reports 0
                // changes.
                return Ok(new GenericUpdateResponse(id, 0));
            }
            _adminActivityFactory.Create<Db.AccessPrivilegeGroup, Reader>(db, accessGroup, ActivityType.RemoveReaderAccessPrivilegeGroup, assignedAccessPrivilegeGroup.Reader);
            db.APGReaderAssignments.Remove(assignedAccessPrivilegeGroup);
            // The lock-side delete runs before SaveChangesAsync. If it throws, the tracked removal
            // and activity are never saved.
            await _engageLink.DeleteEngageLockAPG(session.TenantId, id, reader);
            var results = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, results));
        }

        /// <summary>
        /// Create a new access privilege group, populate Id and CreatedOn for response.
        /// </summary>
        /// <param name="request">Request body, populated by FromBody</param>
        /// <returns>200</returns>
        [HttpPost()]
        [ApiDocs(Name = "AccessPrivilegeGroups-post", Description = "Create a new access privilege group, populate the Id of the new created access privilege group to have Id for response.")]
        public async Task<ActionResult<GenericCreateResponse>> Create([FromBody] Db.AccessPrivilegeGroup request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Creating needs Add_Access_Privilege_Groups on a live partition of the admin's own
            // customer. Otherwise the partition id is reported as not found.
            var partition = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .FilterPartitionByPermission(session, Db.Permissions.Add_Access_Privilege_Groups).FirstOrDefaultAsync(a => a.Id == request.PartitionId);
            if (partition == null)
            {
                return ReturnNotFoundError("PartitionId", request.PartitionId);
            }
            // The loaded, tracked partition replaces whatever partition data came in the request
            // body.
            request.Partition = partition;

            db.AccessPrivilegeGroups.Add(request);
            _adminActivityFactory.Create<AccessPrivilegeGroup>(db, request, request.Id, ActivityType.Added);
            var results = await db.SaveChangesAsync();
            // request.Id is read after the save, which is when the database assigns it to the new
            // row.
            return Ok(new GenericCreateResponse(results, request.Id));
        }

        /// <summary>
        /// Returns true only if unselect is a JSON array holding a string that, once lowercased,
        /// equals test. Callers must therefore pass test in lowercase.
        /// </summary>
        private bool ShouldUnselect(string? unselect, string test)
        {
            bool shouldUnselect = false;
            try
            {
                // A null or malformed unselect makes Deserialize throw. The empty catch turns that
                // into false. A non-string element throws from GetString, which ends the loop but
                // keeps any match already found.
                JsonElement[] inclusionsArray = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(unselect) ?? Array.Empty<JsonElement>();

                foreach (JsonElement inclusion in inclusionsArray)
                {
                    var str = inclusion.GetString() ?? string.Empty;

                    if (str.ToLower() == test)
                    {
                        shouldUnselect = true;
                    }
                }
            }
            catch
            {

            }

            return shouldUnselect;
        }
    }
}
