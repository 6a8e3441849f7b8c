/*
 * Serves an authorised administrator a filtered, sorted, paged list of elevator floors. It builds
 * one query that starts at the session customer's sites, narrows to elevator panels and their
 * elevators, and optionally narrows to one partition. It then applies schedule-management
 * permissions, flattens to floors and projects each floor into AvailableFloorInfo. Nothing runs
 * against the database until DefaultPagedResponse is awaited, which happens before the context is
 * disposed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using LinqKit;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using System.Text.Json;
using Newtonsoft.Json.Linq;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{

    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Add_Floor_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/Available")]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/Available/{partitionId}")]
        public async Task<ActionResult<GenericPagedResponse<AvailableFloorInfo>>> Get([FromRoute] int partitionId, [FromQuery] GenericPagedRequest<AvailableFloorInfo> request, CancellationToken ct = default)
        {
            // Declared with using, so the context is disposed when the method returns; the query
            // must therefore run inside the awaited paging call below.
            using var db = await GetDb();
            var scope = await GetAdminSession();
            var filteredSites = db.Sites.BindCustomer(scope.CustomerId).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();
            // Panels are filtered with the "is" test and then cast, because only ElevatorPanel
            // exposes Elevators.
            var filteredElevators = filteredSites.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators).FilterSoftDeleted();
            // The route without {partitionId} leaves it at int's default of 0, which skips the
            // partition filter.
            if (partitionId != 0)
                filteredElevators = filteredElevators.Where(e => e.ParentPanel.PartitionId == partitionId);
            // Distinct removes repeated floors produced by flattening elevators.
            var floors = filteredElevators
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(scope, Permissions.View_Elevators, Permissions.Add_Floor_OneTimeRuns) //Applies partition permissions AND txn 74 permissions
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .Distinct()
                .OrderBy(a => a.Name);

            // Site, partition and parent names are reached through navigations, so the database
            // query supplies them without separate loads.
            var availableFloorsWithoutFilter = floors.Select(b => new AvailableFloorInfo
            {
                Id = b.Id,
                PartitionId = b.Parent.ParentPanel.Site.PartitionId,
                Name = b.Name,
                SiteName = b.Parent.ParentPanel.Site.Name,
                ParentName = b.Parent.Name,
                FloorNumber = b.FloorNumber,
            }) ;
            var availableFloors = availableFloorsWithoutFilter.OptionalFilter(request.Filter);

            // The two order definitions sort by ParentName, then FloorNumber, so "Lift A" floors 1
            // and 2 come before "Lift B" floor 1.
            return Ok(await DefaultPagedResponse(availableFloors, request, ct, new OrderByDefinition(OrderByDirection.asc, nameof(AvailableFloorInfo.ParentName)), new OrderByDefinition(OrderByDirection.asc, nameof(AvailableFloorInfo.FloorNumber))));
        }
    }
}
