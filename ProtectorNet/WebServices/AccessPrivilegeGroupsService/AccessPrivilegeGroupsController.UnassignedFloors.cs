/*
 * Returns one page of elevator floors that an access privilege group does not yet have, and the
 * endpoint is reachable only when the feature gate is on. The method opens a database context and
 * reads the admin session, then loads the group through permission and soft-delete filters. It
 * builds a deferred floor query scoped to the group's partition that leaves out floors already
 * assigned, then hands the query to the paging helper, which runs it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Obsidian;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// Gets the unassigned floors for access privileges
        /// </summary>
        /// <param name="id">The access privilege group id</param>
        /// <param name="request">The paging detail</param>
        [HttpGet("/api/AccessPrivilegeGroups/{id}/Floors/Unassigned")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [FeatureGate(VendorFeatureFlags.Elevators)]
        public async Task<ActionResult<GenericPagedResponse<FloorAssignmentInfo>>> QueryUnassignedFloors([FromRoute] int id, [FromQuery] GenericPagedRequest<FloorAssignmentInfo> request, CancellationToken ct = default)
        {

            // The context is disposed when the method returns, so the deferred query must run
            // before then, which it does at the awaited paging call.
            using var db = await GetDb();

            // Both the group lookup and the elevator query filter by this session's permissions.
            var session = await GetAdminSession();

            // A group the session may not see, or one that is soft-deleted, is treated the same as
            // a missing id.
            var accessGroup = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups).FilterSoftDeleted().Where(x => x.Id == id).FirstOrDefaultAsync(ct);

            // The 404 response names the "id" route parameter as the cause.
            if (accessGroup is null)
                return ReturnNotFoundError("id", id);

            // This is not executed here; it stays an IQueryable, so the exclusion below becomes
            // part of the same database query.
            var assigned = db.AccessPrivilegeGroups.Where(a => a.Id == accessGroup.Id).SelectMany(a => a.FloorsAssigned);

            // Elevators are filtered before being flattened into floors, so floors of elevators
            // the admin may not view never appear. Example: if an elevator has floors 1, 2 and 3
            // and the group holds floor 2, only 1 and 3 remain.
            var query = db.Elevators.FilterSoftDeleted().Where(x => x.ParentPanel.PartitionId == accessGroup.PartitionId)
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.View_Access_Privilege_Groups).SelectMany(a=> a.Floors).FilterSoftDeleted()
                .OptionalFilter(request.Filter).Where(e => !assigned.Any(a => a.FloorId == e.Id)).Select(r => new FloorAssignmentInfo
                {
                    Name = r.Name,
                    Id = r.Id,
                    ParentPanelId = r.Parent.ParentPanelId,
                    ParentName = r.Parent.Name,
                    ElevatorId = r.Parent.Id
                });

            // The query runs here, with ascending Name passed as the default ordering.
            var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
            return Ok(response);
        }
    }
}
