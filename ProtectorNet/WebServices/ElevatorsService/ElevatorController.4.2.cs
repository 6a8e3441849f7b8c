/*
 * Exposes HTTP endpoints that list elevators, list floors and return the live status of a single
 * floor. Each action builds its query the same way. It starts from non-deleted sites, flattens
 * them to non-deleted panels and keeps only elevator panels. It then takes their non-deleted
 * elevators, filtered by the admin session's read permission. The listing actions add optional
 * filters and pass the deferred query to DefaultPagedResponse with an ascending name sort. The
 * floor lookup instead loads one floor row, then walks the shared _statusTracker from the elevator
 * entry down to a per-relay floor entry.
 */
using System.Linq.Expressions;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lockset.Schlage.Common.Events.Types;
using ProtectorNet.CommonActors;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebServices.ElevatorsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Elevators Service", "Manage elevators")]
[FeatureGate(VendorFeatureFlags.Elevators)]
public partial class ElevatorController : SydeRo
{
    /// <summary>
    /// Action to get all elevators.
    /// </summary>
    [HttpPost("GetElevatorTypes")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [PermissionRequired(Permissions.ElevatorRead)]
    public async Task<ActionResult<GenericPagedResponse<Elevator>>> Index(QueryElevators request, Permissions? permission)
    {
        var db = await GetDb();
        // The admin session feeds the permission filter below and, in the floor lookup, supplies
        // the tenant key for the status tracker.
        var session = await GetAdminSession();

        // Soft-deleted sites are removed before flattening, so panels under a deleted site are
        // excluded even if the panel itself is not marked deleted.
        var locksets = db.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted();

        // The type test and cast keep only elevator panels, since only those expose Elevators;
        // nothing runs against the database until DefaultPagedResponse executes the query.
        var baseQuery = locksets.Where(t => t is ElevatorPanel)
                    .Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission(session, Permissions.ElevatorRead, permission)
                    .OptionalFilter(request.Filter);

        // When PartitionId is null, elevators from every partition the permission filter allows
        // are returned.
        if (request.PartitionId != null)
        {
            baseQuery = baseQuery.Where(e => e.ParentPanel.PartitionId == request.PartitionId.Value);
        }

        // The default order is ascending by elevator Name, with paging taken from the request.
        var result = await DefaultPagedResponse(baseQuery, request, new OrderByDefinition(OrderByDirection.Asc, nameof(Elevator.Name)));

        return Ok(result);
    }

    /// <summary>
    /// Get a single floor by id.
    /// </summary>
    [HttpGet("GetFloorData/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [PermissionRequired(Permissions.ElevatorRead)]
    public async Task<IActionResult> GetSingleFloorById(int id, CancellationToken ct)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var locksets = db.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted();

        // The Include chain loads Parent and ParentPanel because the status lookup needs the panel
        // id and panel model. The id is matched only after every filter, so a floor under a
        // deleted or unpermitted elevator yields not found.
        var floor = await locksets.Where(t => t is ElevatorPanel)
                    .Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission(session, Permissions.ElevatorRead, null)
                    .SelectMany(a => a.Floors)
                    .Include(e => e.Parent).ThenInclude(p => p.ParentPanel).FirstOrDefaultAsync(e => e.Id == id, ct);

        if (floor == null)
            return ReturnNotFoundError("id", id);

        // The tracker is keyed by tenant, then panel id, then elevator id; a missing elevator
        // entry is reported as a not-found floor.
        var state = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Elevator, floor.Parent.ParentPanelId, StatusEntityCategory.Elevators, floor.ParentlId);
        if (state == null)
            return ReturnNotFoundError("id", id);

        // Expander and relay indices are treated as one-based with eight relays per expander,
        // which gives a zero-based relay slot; for example, expander 2 and relay 3 give (1 * 8) +
        // 2 = 10.
        var relayNumber = (floor.ExpanderIndex - 1) * 8 + (floor.RelayIndex - 1);
        // GetOrAddChild can create the floor entry keyed by relay slot and panel model; the
        // as-cast yields null if the child is not a FloorStatusEntity.
        var floorStateData = state?.GetOrAddChild(_statusTracker, StatusEntityCategory.ElevatorFloor, relayNumber, floor.Parent.ParentPanel.PanelModel) as FloorStatusEntity;
        if (floorStateData == null)
            return ReturnNotFoundError("id", id);

        // The response body is the live status entity, not the database floor row.
        return Ok(floorStateData);
    }

    /// <summary>
    /// Action to get all floors.
    /// </summary>
    [HttpPost("GetFloors", Name = nameof(GetFloors))]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [PermissionRequired(Permissions.ElevatorRead)]
    public async Task<ActionResult<GenericPagedResponse<Floor>>> GetFloors(QueryFloors request, Permissions? permission, int? panelId)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var locksets = db.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted();

        var baseQuery = locksets.Where(t => t is ElevatorPanel)
                    .Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission(session, Permissions.ElevatorRead, permission)
                    .SelectMany(a => a.Floors)
                    .OptionalFilter(request.Filter);

        if (request.PartitionId != null)
        {
            baseQuery = baseQuery.Where(e => e.Parent.ParentPanel.PartitionId == request.PartitionId.Value);
        }

        if (request.ElevatorId != null)
        {
            // Filters on the owning elevator's id, which narrows the floors to a single elevator.
            baseQuery = baseQuery.Where(e => e.ParentlId == request.ElevatorId.Value);
        }

        // Both a null and a non-positive panelId skip this filter, so 0 returns floors from all
        // panels.
        if (panelId != null && panelId > 0)
        {
            baseQuery = baseQuery.Where(e => e.Parent.ParentPanelId == panelId.Value);
        }

        // The floor's own name becomes FloorIdentifier, and its parent elevator's name becomes
        // LevelIdentifier.
        var resultQueryAnon = baseQuery.Select(e => new
        {
            e.Id,
            e.Description,
            FloorIdentifier = e.Name,
            LevelIdentifier = e.Parent.Name,
            e.Enabled,
            e.RequestType
        });

        var generalPanelList = resultQueryAnon.Select(e => new QueryFloorsData()
        {
            Id = e.Id,
            Description = e.Description,
            FloorIdentifier = e.FloorIdentifier,
            LevelIdentifier = e.LevelIdentifier,
            RequestType = e.RequestType,
            Enabled = e.Enabled
        });

        // The default sort uses FloorIdentifier, which holds the floor name in the returned
        // QueryFloorsData rows.
        var result = await DefaultPagedResponse(generalPanelList, request, new OrderByDefinition(OrderByDirection.Asc, nameof(QueryFloorsData.FloorIdentifier)));
        return Ok(result);
    }
}
