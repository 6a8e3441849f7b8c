/*
 * Serves read-only HTTP endpoints for privilege groups: the users not yet in a group, the tags
 * assigned to a group, the access-privilege tags not yet assigned, and a single group by id. Every
 * action follows the same sequence. It opens a database context, gets the admin session, and
 * builds a deferred EF Core query narrowed by FilterActorByPermission and FilterSoftDeleted. It
 * then either pages the query through DefaultPagedResponse or reads one record. The context is
 * disposed in a finally block, so it is released even if the session lookup or the query throws.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        [HttpGet("/api/AccessPrivilegeGroups/{id}/Users/Unassigned")]
        public async Task<ActionResult<GenericPagedResponse<User>>> QueryUnassignedUsers([FromRoute] int id, [FromQuery] GenericPagedRequest<User> request, CancellationToken ct = default)
        {
            // The context is obtained outside the try, so if GetDb throws there is nothing to
            // dispose. The null-conditional in finally tolerates a null context.
            var db = await GetDb();
            HCCustomSession session;

            try
            {
                session = await GetAdminSession();
                // This is a deferred query of the users already linked to group id. It is not
                // executed here; it is composed into the Except below and runs as part of one
                // query.
                var assignedUsers = db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .SelectMany(a => a.Users)
                .Select(a=>a.User)
                .OptionalFilter(request.Filter)
                .Distinct();

                // Candidates are the users of the group's partition, kept only where the session
                // passes the ASSIGN_USER and READ checks keyed on partition id and user id. Users
                // already in the group are then removed. For example, if the partition holds A, B
                // and C and the group holds B, the result is A and C. If the group does not exist
                // or is filtered out, the result is an empty page rather than a 404.
                var query = db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .Where(e=>e.Id == id)
                    .Select(e=>e.Partition)
                    .SelectMany(e=>e.Users)
                .FilterActorByPermission(session, a=>a.PartitionId, a=>a.UserId, Permissions.Manage_Access_Privilege_Group_Membership, Permissions.View_Users)
                .Select(a=>a.User)
                .OptionalFilter(request.Filter)
                .FilterSoftDeleted()
                .Except(assignedUsers)
                .Distinct();

                // Results are sorted ascending by FirstName, then by LastName.
                var response = await DefaultPagedResponse(query, request, ct,
                    new OrderByDefinition(OrderByDirection.ASCENDING, nameof(Db.User.FirstName)),
                    new OrderByDefinition(OrderByDirection.ASCENDING, nameof(Db.User.LastName))

                );

                return new OkObjectResult(response);
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/AccessPrivilegeGroups/{id}/Tags")]
        public async Task<ActionResult<GenericPagedResponse<Tag>>> QueryAssignedTag([FromRoute] int id, [FromQuery] GenericPagedRequest<Tag> request, CancellationToken ct = default)
        {
            var db = await GetDb();
            HCCustomSession session;

            try
            {
                session = await GetAdminSession();
                // The result is the tags of group id, provided the group is readable and not
                // soft-deleted. If the id is unknown or filtered out, the result is an empty page,
                // not a 404.
                var query = db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .Include(a=>a.Tags)
                    .Where(a => a.Id == id)
                    .SelectMany(a => a.Tags)
                    .OptionalFilter(request.Filter);

                var response = await DefaultPagedResponse(query, request, ct,
                    new OrderByDefinition(OrderByDirection.ASCENDING, nameof(Tag.Name))

                );

                return new OkObjectResult(response);
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/AccessPrivilegeGroups/{id}/Tags/Unassigned")]
        public async Task<ActionResult<GenericPagedResponse<Tag>>> QueryUnassignedTag([FromRoute] int id, [FromQuery] GenericPagedRequest<Tag> request, CancellationToken ct = default)
        {
            var db = await GetDb();
            HCCustomSession session;

            try
            {
                session = await GetAdminSession();

                // This deferred query of the group's current tags is only used as the subtrahend
                // of the Except below.
                var assigned = db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .Include(a => a.Tags)
                    .Where(a => a.Id == id)
                    .SelectMany(a => a.Tags);
                // The pool is every tag in the AccessPrivilege category, minus the group's tags,
                // with the request filter applied after the subtraction. If the group is filtered
                // out, the assigned set is empty, so every tag in that category is returned.
                var query = db.Tags.Where(t => t.Category == TagCategory.AccessPrivilege)
                    .Except(assigned)
                    .OptionalFilter(request.Filter);

                var response = await DefaultPagedResponse(query, request, ct,
                    new OrderByDefinition(OrderByDirection.ASCENDING, nameof(Tag.Name))
                );

                return new OkObjectResult(response);
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <remarks>
        /// Find AccessPrivilegeGroup by id
        /// </remarks>
        /// <response code="200">Success</response>
        /// <response code="404">Resource cannot be found</response>
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [HttpGet("/api/AccessPrivilegeGroups/{id}")]
        public async Task<ActionResult<GenericFindResponse<AccessPrivilegeGroup>>> FindAccessPrivilegeGroup([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await this.GetDb();
            HCCustomSession session;

            try
            {
                session = await GetAdminSession();

                // A missing, soft-deleted or permission-filtered group all produce
                // the same 404 response below.
                var record = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id)
                    .FirstOrDefaultAsync(ct);

                if (record == null)
                    return ReturnNotFoundError(nameof(id), id);

                return new OkObjectResult(new GenericFindResponse<AccessPrivilegeGroup>(record));
            }
            finally
            {
                db?.Dispose();
            }
        }
    }
}
