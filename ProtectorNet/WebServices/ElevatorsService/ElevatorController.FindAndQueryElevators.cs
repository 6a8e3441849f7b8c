/*
 * Serves read-only elevator lookups for a signed-in administrator. Both endpoints open a database
 * context and fetch the admin session. They then walk from sites to their non-deleted elevator
 * panels and on to the elevators, and keep only the devices that session's permissions allow. The
 * single lookup includes the reader and its actions, then loads active floors separately and sorts
 * them. The list endpoint adds an optional request filter and partition match, then pages the
 * results.
 */
#nullable enable

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;

using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

using static ProtectorNet.Db.PermissionQueryableHelpers;
using static ProtectorNet.ServiceExtensionHelpers;

namespace ProtectorNet.WebServices.ElevatorsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.Elevators)]
public partial class ElevatorController: SydeRo
{
    [HttpGet("/api/Elevators/{id}")]
    public async Task<ActionResult<GenericFindResponse<Elevator>>> FindElevator([FromRoute] int id)
    {
        using var dbService = await GetDb();
        var session = await GetAdminSession();

        // Soft-delete filtering runs at site, panel and elevator level, so an active elevator
        // under a deleted site or panel is still excluded.
        var panels = dbService.Sites
            .Include("Panels.Elevators.Reader")
            .FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted()
            .Where(t => t is ElevatorPanel)
            .Select(a => (ElevatorPanel)a)
            .SelectMany(a => a.Elevators)
            .Include(e => e.Reader).ThenInclude(x => x!.ReaderAction)
            .Include(e => e.Reader).ThenInclude(x => x!.ReaderTSAction0)
            .Include(e => e.Reader).ThenInclude(x => x!.ReaderTSAction1)
            .Include(e => e.Reader).ThenInclude(x => x!.ReaderTSAction2)
            .Include(e => e.Reader).ThenInclude(x => x!.ReaderTSAction3)
            .Include(e => e.Reader).ThenInclude(x => x!.ReaderTSAction4)
            .FilterSoftDeleted();

        var filtered = panels.FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators);

        // The id is matched only after permission filtering, so an elevator the admin may not see
        // returns 404 exactly like one that does not exist.
        var response = await filtered.FirstOrDefaultAsync(a => a.Id == id);

        if (response is null)
        {
            return new NotFoundObjectResult(id);
        }

        // The explicit query loads only floors whose DeletedOn is null; it runs synchronously
        // inside this async method.
        dbService.Entry(response).Collection(a => a.Floors).Query().Where(u => u.DeletedOn == null).Load();

        // The reader was included whatever its deletion state, so a deleted one is detached here.
        if (response.Reader?.DeletedOn != null)
            response.Reader = null;

        // Floors are sorted ascending by FloorNumber, so numbers 3, 1, 2 come back as 1, 2, 3.
        response.Floors = response.Floors.OrderBy(e => e.FloorNumber).ToList();

        return new OkObjectResult(new GenericFindResponse<Elevator>(response));
    }

    [HttpGet("/api/Elevators")]
    [HttpGet("/api/Elevators/ByPrivilege/{permission}")]
    public async Task<ActionResult<GenericPagedResponse<Elevator>>> QueryElevators([FromRoute] Permissions? permission, [FromQuery] QueryElevators request)
    {

        using var dbService = await GetDb();
        var session = await GetAdminSession();

        var panels = dbService.Sites
            .FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted()
            .Where(t => t is ElevatorPanel)
            .Select(a => (ElevatorPanel)a)
            .SelectMany(a => a.Elevators);

        // The permission is null on the plain route and taken from the URL on the ByPrivilege
        // route.
        var query = panels.FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, permission).OptionalFilter(request.Filter);

        if (request.PartitionId.HasValue)
        {
            // The partition is matched on the parent panel, not on the elevator.
            query = query.Where(e => e.ParentPanel!.PartitionId == request.PartitionId.Value);
        }

        // Name ascending is the ordering passed to the paging helper.
        var response = await DefaultPagedResponse(query, request, new OrderByDefinition[] {
                new OrderByDefinition(OrderByDirection.asc, nameof(Elevator.Name)),
            });

        return new OkObjectResult(response);
    }
}
