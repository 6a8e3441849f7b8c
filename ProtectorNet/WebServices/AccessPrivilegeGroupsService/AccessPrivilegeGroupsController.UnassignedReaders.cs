/*
 * For one access privilege group, returns a page of readers that may still be added to it. The
 * group is loaded first, so that its partition and current assignments can narrow a second query
 * over panel readers, which is then sorted and paged.
 */
#pragma warning disable 1591
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class AccessPrivilegeGroupsController : SydeRo
    {

        /// <summary>
        /// Get a paged list of the readers not yet assigned to the access privilege group
        /// </summary>
        /// <returns></returns>
        [HttpGet("/api/AccessPrivilegeGroups/{id}/Readers/Unassigned")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> QueryUnassignedReaders([FromRoute] int id, [FromQuery] GenericPagedRequest<ReaderAssignmentInfo> request, CancellationToken ct = default)
        {
            // The context is disposed when the action returns, so the reader query must run before
            // then.
            using var db = await GetDb();

            var adminSession = await GetAdminSession();

            // The same not-found result covers an id that does not exist, a soft-deleted group,
            // and a group removed by the admin-session filter.
            var accessGroup = await db.AccessPrivilegeGroups
                .Include(e => e.ReadersAssigned)
                .ThenInclude(e => e.Reader)
                .Include(e => e.ReadersAssigned)
                .ThenInclude(e => e.UserTimeZone)
                .FilterActorByPermission(adminSession, Permissions.View_Access_Privilege_Groups)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            if (accessGroup == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Only assignments whose AssignedPartitions include the group's partition count here,
            // so a reader assigned under another partition is still listed. If the list is empty,
            // no reader is excluded.
            List<int> assigned = accessGroup.ReadersAssigned
                .Where(e => e.AssignedPartitions.Contains(accessGroup.PartitionId))
                .Select(e => e.ReaderId).ToList();

            // Both ternaries prefer the inside door: a reader with only an outside door takes that
            // door's name and id. The door filter keeps DoorId from falling back to 0.
            // Discriminator is the runtime type name of the parent panel.
            var query = db.Panels.FilterSoftDeleted()
                .Where(e => e is DoorPanel || e is SchlageGateway || e is AssaDSR || e is LocksetIntegrationGateway)
                .SelectMany(e => e.Readers)
                .FilterDoorReaderByPermission(adminSession, Db.Permissions.View_Doors, Db.Permissions.View_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .Where(e => e.ParentPanel.PartitionId == accessGroup.PartitionId && (e.InsideDoor != null || e.OutsideDoor != null) && !assigned.Contains(e.Id))
                    .Select(e => new ReaderAssignmentInfo
                    {
                        Id = e.Id,
                        Name = e.Name,
                        ParentName = e.InsideDoor != null ? e.InsideDoor.Name : e.OutsideDoor != null ? e.OutsideDoor.Name : null,
                        ParentPanelId = e.ParentPanelId,
                        DoorId = e.InsideDoor != null ? e.InsideDoor.Id : e.OutsideDoor != null ? e.OutsideDoor.Id : 0,
                        Discriminator = e.ParentPanel!.GetType().Name
                    });

            // The default order is ascending by Name, and the page comes from request.
            var payload = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
            return Ok(payload);
        }
    }
}
