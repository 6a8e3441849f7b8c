/*
 * Exposes two POST endpoints that, for one access privilege group, page through the elevator
 * floors or the elevator readers in that group's partition that the group has not yet been linked
 * to. Each action opens a database context, loads the caller's admin session, and resolves the
 * group through permission and soft-delete filters, returning a not-found reply when it is absent.
 * It then builds a single deferred query over the non-deleted elevators in the group's partition
 * that the session may see. That query flattens them to floors or readers, drops those already
 * linked to the group, and projects them to assignment rows. The query is handed to the
 * paged-response helper with ascending name as the default order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LinqKit;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Abstract;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Callers must authenticate with either the cookie scheme or the apikey scheme, and the route
    /// prefix is the controller name without its Controller suffix.
    /// </summary>
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = $"{CookieAuthenticationDefaults.AuthenticationScheme},apikey")]
    public class AccessPrivilegeGroupsController : SydeRo
    {


        [HttpPost("{id}/assignedFloors")]
        public async Task<ActionResult<GenericPagedResponse<FloorAssignmentInfo>>> FloorsAssignedToGroup(int id,GenericPagedRequest<FloorAssignmentInfo> request, CancellationToken ct)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The lookup is filtered by permission and soft delete, so a group the session cannot
            // see gets the same not-found reply as an unknown id.
            var group = await db.AccessPrivilegeGroups.FilterActorByPermission(session).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id== id,ct);
            if (group == null)
                return ReturnNotFoundError(nameof(id), id);

            // This stays an unexecuted query and is only used inside the main query's Where, so
            // the exclusion runs as part of that one query.
            var assigned = db.AccessPrivilegeGroups.Where(a => a.Id == group.Id).SelectMany(a=>a.FloorsAssigned);

          
            // An expression tree rather than a delegate, so the projection can be translated into
            // the query; floors come from elevators, so Parent here is the elevator and ElevatorId
            // takes r.Parent.Id.
            Expression<Func<Floor, FloorAssignmentInfo >> transform = r => new FloorAssignmentInfo()
            {
                Name = r.Name,
                Id = r.Id,
                ParentPanelId =r.Parent.ParentPanelId,
                ParentName = r.Parent.Name,
                ElevatorId = r.Parent.Id,
            };


            // Floors are soft-delete filtered separately from their elevator, and any floor whose
            // id matches a FloorId already linked to the group is removed, leaving only floors
            // still open to assign.
            var q = db.Elevators
                .FilterSoftDeleted()
                .Where(e => e.ParentPanel.PartitionId == group.PartitionId)
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.PartitionAccess, Permissions.None)
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                .Where(_=>!assigned.Any(a=>a.FloorId ==_.Id))
                .Select(transform);


 
            // Passed as defaultOrderBy to the paged helper, sorting rows by Name ascending.
            var orderTransform = new OrderByDefinition[]
            {
                    new OrderByDefinition(OrderByDirection.Ascending, nameof(FloorAssignmentInfo.Name))
            };

            var response = await DefaultPagedResponse(q, request, ct,
                defaultOrderBy: orderTransform
                );

            return Ok(response);
        }



        [HttpPost("{id}/assignedReaders")]
        public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> ReadersAssignedToGroup(int id, GenericPagedRequest<ReaderAssignmentInfo> request, CancellationToken ct)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var group = await db.AccessPrivilegeGroups.FilterActorByPermission(session).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id, ct);
            if (group == null)
                return ReturnNotFoundError(nameof(id), id);

            var assigned = db.AccessPrivilegeGroups.Where(a => a.Id == group.Id).SelectMany(a => a.ReadersAssigned);



            // ExitReaderBTB is true only for readers whose purpose is Exit, and ParentPanelId
            // reads the elevator's panel id through r.Parent.ParentPanel.Id.
            Expression<Func<Reader, ReaderAssignmentInfo>> transform = r => new ReaderAssignmentInfo()
            {
                ExitReaderBTB = r.ReaderPurpose == ReaderPurpose.Exit,
                Name = r.Name,
                Id = r.Id,
                ParentPanelId = r.Parent.ParentPanel.Id,
                ParentName = r.Parent.Name,
                ParentElevatorId = r.Parent.Id,
            };


            // Same shape as the floor query, but here the request filter runs before the
            // soft-delete filter, and readers are excluded by matching ReaderId links.
            var q = db.Elevators
               .FilterSoftDeleted()
               .Where(e => e.ParentPanel.PartitionId == group.PartitionId)
               .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.PartitionAccess, Permissions.None)
               .SelectMany(a => a.Readers)
               .OptionalFilter(request.Filter)
               .FilterSoftDeleted()
               .Where(_ => !assigned.Any(a => a.ReaderId == _.Id))
               .Select(transform);

            var orderTransform = new OrderByDefinition[]
            {
                            new OrderByDefinition(OrderByDirection.Ascending, nameof(ReaderAssignmentInfo.Name))
            };

            var response = await DefaultPagedResponse(q, request, ct,
                defaultOrderBy: orderTransform
                );

            return Ok(response);
        }


    }
}
