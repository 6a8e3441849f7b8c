/*
 * Detaches a reader or a floor from an access privilege group for the current admin session. Each
 * method first loads the group only if the session may edit it and it is not soft-deleted, with
 * its assignments included. It then looks up the target through the site and panel hierarchy under
 * partition permissions. A missing group or target gives a not-found error, and a target that is
 * not assigned gives zero changes. Otherwise an admin activity is recorded and the assignment row
 * is removed in a single save.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.Software.ControllerBase;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Models;
using ProtectorNet.WebAPI.Common.Paginator;
using ProtectorNet.WebAPI.Common.Swagger.Examples;
using ProtectorNet.WebAPI.DTOs.Auth;
using ProtectorNet.WebAPI.DTOs.AccessPrivilegeGroups;
using ProtectorNet.WebAPI.Helpers;
using Swashbuckle.AspNetCore.Filters;
using System.ComponentModel.DataAnnotations;
using System.Transactions;
using SortDirection = ProtectorNet.WebAPI.Common.Models.SortDirection;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        public async Task<ActionResult<GenericUpdateResponse>> RemoveReaderFromAccessPrivilegeGroup(
            int id, int readerId)
        {
            using var dbCtx = await GetDb();
            var session = await GetAdminSession();

            var apg = await dbCtx.AccessPrivilegeGroups
                .FilterActorByPermission(session, Permissions.Edit)
                .FilterSoftDeleted()
                .Include(a => a.ReadersAssigned)
                .ThenInclude(a => a.Reader)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (apg == null)
                return ReturnNotFoundError(nameof(id), id);

            // The reader is reached through non-deleted sites and their panels of type
            // ControllerBase. Permission is checked against the reader's parent panel partition,
            // with View on the reader and Edit as the parent permission.
            var reader = await dbCtx.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .OfType<ControllerBase>()
                .SelectMany(a => a.Readers).FilterSoftDeleted()
                .FilterActorByPermission(session, dbRestriction: r => r.ParentPanel.PartitionId, currentObject: r => r.Id, Permissions.View, parentPermission: Permissions.Edit)
                .Where(a => a.Id == readerId).FirstOrDefaultAsync();

            if (reader == null)
                return ReturnNotFoundError(nameof(readerId), readerId);

            // This runs in memory on the collection loaded by the Include above, so dropping that
            // Include would break the lookup.
            var readerAssignment = apg.ReadersAssigned.Where(a => a.ReaderId == readerId).FirstOrDefault();
            // An unassigned reader is treated as success with zero changes, so repeating the call
            // does not fail.
            if (readerAssignment == null)
                return new OkObjectResult(new GenericUpdateResponse(id, 0));

            // The activity is added to the same context before SaveChangesAsync, so it is
            // persisted together with the removal.
            _adminActivityFactory.Create(dbCtx, apg, ActivityType.Updated, reader);

            dbCtx.APGReaderAssignments.Remove(readerAssignment);
            var changes = await dbCtx.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse(id, changes));
        }
        public async Task<ActionResult<GenericUpdateResponse>> RemoveFloorFromAccessPrivilegeGroup(
            int id, int floorId)
        {
            using var dbCtx = await GetDb();
            var session = await GetAdminSession();

            var apg = await dbCtx.AccessPrivilegeGroups
                .Include(a => a.FloorsAssigned)
                .ThenInclude(a => a.Floor)
                .FilterActorByPermission(session, Permissions.Edit)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (apg == null)
                return ReturnNotFoundError(nameof(id), id);

            // Floors are found only through elevator panels and their elevators, with soft-deleted
            // rows excluded at each level. The permission check applies to the elevator's parent
            // panel partition rather than to the floor itself.
            var floor = await dbCtx.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels).OfType<ElevatorPanel>().FilterSoftDeleted().SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterActorByPermission(session,
                dbRestriction: e => e.ParentPanel.PartitionId,
                currentObject: e => e.Id,
                Permissions.View, parentPermission: Permissions.Edit)
                .SelectMany(a => a.Floors).FilterSoftDeleted()
                .Where(a => a.Id == floorId).FirstOrDefaultAsync();

            if (floor == null)
                return ReturnNotFoundError(nameof(floorId), floorId);

            var floorAssignment = apg.FloorsAssigned.Where(a => a.FloorId == floorId).FirstOrDefault();
            if (floorAssignment == null)
                return new OkObjectResult(new GenericUpdateResponse(id, 0));

            // This logs the floor loaded through ThenInclude, whereas the reader method logs the
            // separately queried reader.
            _adminActivityFactory.Create(dbCtx, apg, ActivityType.Updated, floorAssignment.Floor);

            dbCtx.APGFloorAssignments.Remove(floorAssignment);
            var changes = await dbCtx.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse(id, changes));
        }
    }
}
