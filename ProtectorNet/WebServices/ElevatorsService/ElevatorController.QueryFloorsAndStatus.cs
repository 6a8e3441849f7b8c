/*
 * Serves two elevator-floor endpoints. QueryFloors builds one deferred Entity Framework query that
 * walks from non-deleted sites through elevator panels and elevators down to floors. It narrows
 * the query by the admin's rights, an optional filter, partition and panel, then projects each
 * floor into a flat row and hands it to the shared paged response with a default sort.
 * QueryFloorStatus uses the same scoping to find a single floor. It then looks up that floor's
 * elevator in the status tracker and gets or creates the floor's status child, keyed by a position
 * derived from the expander and relay indexes.
 */
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.ElevatorsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public partial class ElevatorController : SydeRo
    {
        [HttpGet("/api/Floors")]
        [HttpGet("/api/Floors/ByPartition/{partitionId}")]
        [HttpGet("/api/Floors/ByPrivilege/{permission}")]
        [HttpGet("/api/Panels/{panelId}/Floors")]
        [HttpGet("/api/Panels/{panelId}/Floors/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<Floor>>> QueryFloors(
            [FromRoute] Permissions? permission,
            [FromRoute] int? panelId,
            [FromRoute] int? partitionId,
            [FromQuery] QueryFloors request)
        {
            using var dbContext = await GetDb();

            var adminSession = await GetAdminSession();

            // Nothing runs against the database yet. The chain stays a query, narrowed through
            // FilterDevicesByPermission using ViewPanel and the optional route privilege.
            var elevatorPanels = dbContext.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                .Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Permissions.View_Panels, permission);

            // Partition and panel filters below act on this projected row, so they read
            // PartitionId and ParentPanelId from the flattened fields.
            var floorData = elevatorPanels
                .SelectMany(a => a.Floors).FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                .Select(a => new QueryFloorsData
                {
                    Id = a.Id,
                    Name = a.Name,
                    ElevatorId = a.Parent.Id,
                    ElevatorName = a.Parent.Name,
                    Disabled = a.Disabled,
                    ExpanderIndex = a.ExpanderIndex,
                    FloorNumber = a.FloorNumber,
                    FloorTimeZoneId = a.FloorTimeZoneId,
                    HolidayTimeZoneGroupId = a.HolidayTimeZoneGroupId,
                    RelayIndex = a.RelayIndex,
                    ParentPanelId = a.Parent.ParentPanelId,
                    PartitionId = a.Parent.ParentPanel.PartitionId,
                    ParentName = a.Parent.Name
                });

            // The query-string and route partition filters stack. If both are set with different
            // values, the result is empty.
            if (request.PartitionId is not null)
            {
                floorData = floorData.Where(e => e.PartitionId == request.PartitionId);
            }

            if (partitionId is not null)
            {
                floorData = floorData.Where(e => e.PartitionId == partitionId);
            }

            if (panelId is not null)
            {
                floorData = floorData.Where(a => a.ParentPanelId == panelId);
            }

            // Paging uses the request, and the default ordering is elevator name and then floor
            // number, both ascending.
            return new OkObjectResult(await DefaultPagedResponse<QueryFloorsData, Floor>(floorData, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryFloorsData.ParentName)), new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryFloorsData.FloorNumber))));
        }

        [HttpGet("/api/Floors/{id}/Status")]
        public async Task<IActionResult> QueryFloorStatus([FromRoute] int id,
            CancellationToken ct = default)
        {
            using var dbContext = await GetDb();

            var adminSession = await GetAdminSession();

            // This uses the same scoping as QueryFloors but with no route privilege. A floor the
            // session cannot see gives the same not-found answer as one that does not exist.
            var elevatorPanels = dbContext.Sites.FilterSoftDeleted().SelectMany(a => a.Panels)
                .FilterSoftDeleted().Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a)
                .SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession,
                    Permissions.View_Panels, null);

            // Include loads the parent elevator, which is needed for its ParentPanelId in the
            // status lookup below.
            var floor = await elevatorPanels.SelectMany(a => a.Floors).FilterSoftDeleted()
                .Include(e => e.Parent).ThenInclude(p => p.ParentPanel)
                .FirstOrDefaultAsync(e => e.Id == id, ct);

            if (floor is null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Status nodes are keyed by tenant, then panel, then elevator. If the elevator has no
            // node, the request is answered as not found.
            var elevatorEntity = _statusTracker.GetChild(adminSession.TenantId,
                StatusEntityCategory.Panel,
                floor.Parent.ParentPanelId,
                StatusEntityCategory.Elevator,
                floor.ParentlId);

            if (elevatorEntity is null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Both indexes are treated as starting at 1, with eight positions per expander. For
            // example, expander 2 and relay 3 give (1 × 8) + 2 = 10.
            var childIndex = ((floor.ExpanderIndex - 1) * 8) + (floor.RelayIndex - 1);
            // GetOrAddChild may create the floor node using the panel's model. If the child is not
            // a FloorStatusEntity, the `as` cast yields null and the request is answered as not
            // found.
            var floorStatus = elevatorEntity?.GetOrAddChild(_statusTracker,
                StatusEntityCategory.Floor, childIndex,
                ((HardwarePanel)floor.Parent.ParentPanel)!.PanelModel) as
                FloorStatusEntity;

            if (floorStatus is null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            return Ok(floorStatus);
        }
    }
}
