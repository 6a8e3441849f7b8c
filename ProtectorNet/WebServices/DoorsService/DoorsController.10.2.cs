/*
 * Serves two read endpoints for doors: one returns the live status entity of a single door, the
 * other returns a page of doors with their live status attached. Both open a database context,
 * fetch the admin session, then walk sites to panels to doors while dropping soft-deleted rows and
 * rows the session lacks permission for. Status is looked up in _statusTracker under the tenant,
 * the parent panel and the door's index on that panel, or the door Id when no index is set. The
 * list endpoint picks its source from the request's controller filter; by default it tries door
 * kinds in a fixed order until one yields a non-empty page.
 */
#nullable enable

using ProtectorNet;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Auth.Helpers;
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.ModelBinder;
using System.Linq.Expressions;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DoorsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Doors Service", "Manage doors and readers")]
public partial class DoorsController : SydeRo
{
    /// <summary>
    /// On success the response body is the tracked DoorStatusEntity, not the Door row; the door row
    /// is used only to check access and to locate the status entry.
    /// </summary>
    [HttpGet("/Doors/{id}")]
    [ServiceMethodDescription("Get door", "Gets a door, and doesn't return error even if there is already bypassed")]
    [ResourceRef(Controllers.ResourceRef.Doors, Id = "id")]
    [SimpleAuditing]
    public async Task<IActionResult> GetDoor(int id, CancellationToken ct = default)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        // Sites, panels and doors are each filtered for soft deletion, and only doors of type Door
        // on DoorPanel panels that the session may READ are considered, so a door hidden by any of
        // these rules is treated as missing.
        var door = await db.Sites.FilterSoftDeleted()
            .Include(a => a.Panels)
            .ThenInclude(a => a.Doors)
            .ThenInclude(a => a.ParentPanel)
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted()
            .Where(a => a is DoorPanel)
            .SelectMany(a => a.Doors)
            .Where(a => a is Door)
            .Select(a => (Door)a)
            .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.READ)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(a => a.Id == id, ct);
        // A missing id and a door the caller cannot read give the same not-found answer, so
        // neither case is distinguishable from the other.
        if (door is null) return ReturnNotFoundError("id", id);
        // The child key is IndexOnPanel when set, otherwise the door Id, so a door without an
        // index is looked up by its database Id under its parent panel.
        var doorStatus = _statusTracker
            .GetChild(session.TenantId,
                StatusEntityCategory.Panel,
                door.ParentPanelId,
                StatusEntityCategory.Door,
                door.IndexOnPanel ?? door.Id) as DoorStatusEntity;
        // A door with no status entry, or one whose entry is not a DoorStatusEntity, also yields
        // not found rather than an empty status.
        if (doorStatus is null) return ReturnNotFoundError("id", id);
        return Ok(doorStatus);
    }

    [HttpGet("/Doors/")]
    [ResourceRef(ResourceRef.Doors)]
    [ResourceRef(Controllers.ResourceRef.UnmanagedDoors)]
    [SimpleAuditing]
    public async Task<ActionResult<GenericPagedResponse<Door>>> GetDoorsAsync([FromQuery] int? panelId = default,
        [FromQuery] Permissions? permission = default,
        [FromQuery] QueryDoors? request = default,
        CancellationToken ct = default)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        // The permission level defaults to READ when the query omits it; soft-deleted sites and
        // doors are dropped here before sorting or paging.
        var query = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels)
            .Include(a => a.Doors)
            .ThenInclude(a => a.ParentPanel)
            .SelectMany(a => a.Doors)
            .FilterSoftDeleted()
            .FilterByPermissions(session, permission ?? Permissions.READ);
        var sortedAndFiltered = ApplySortAndFilter(query, request);
        // The panel filter is applied after ApplySortAndFilter, so it narrows the already sorted
        // and filtered query.
        if (panelId is not null) sortedAndFiltered = sortedAndFiltered.Where(a => a.ParentPanelId == panelId);
        // Only doors on DoorPanel panels of type Door reach the Managed branch; the cast plus
        // WhereNotNull drops the rest.
        var includedManagedPanelQuery = sortedAndFiltered.Where(a => a.ParentPanel is DoorPanel)
            .Select(a => a as Door).WhereNotNull();
        // A null request falls to the default branch, since request?.ControllerFilter is then
        // null.
        switch (request?.ControllerFilter)
        {
            case ControllerFilter.Managed:
                // The count is taken on the unpaged query and passed by reference into getPage, so
                // the total reflects every match, not just this page.
                var totalCount = await includedManagedPanelQuery.CountAsync(ct);
                var list = await includedManagedPanelQuery.getPage(request, ref totalCount)
                    .Select(a => a as Door).WhereNotNull().Select(a => new
                    {
                        data = a,
                        status = _statusTracker.GetChild(session.TenantId,
                            StatusEntityCategory.Panel,
                            a.ParentPanelId, StatusEntityCategory.Door,a.IndexOnPanel ?? a.Id) as DoorStatusEntity
                    })
                    .ToListAsync(ct);
                // Status is attached after the list is materialised, by copying each looked-up
                // entity onto its door.
                list.ForEach(a => a.data.Status = a.status);
                // hasNext compares the total with the rows seen up to this page: total 25,
                // PageSize 10, PageIndex 1 and 10 rows gives 25 > 20, true; at PageIndex 2 with 5
                // rows 25 > 25 is false.
                return new GenericPagedResponse<Door>(
                    hasNext: totalCount > list.Count + request.PageSize * request.PageIndex, hasPrev: 0 < request.PageIndex,
                    totalCount: totalCount,
                    list: list.Select(a => a.data).ToList(), request.PageIndex, request.PageSize);
            // The Unmanaged filter returns an empty first page without querying the database.
            case ControllerFilter.Unmanaged:
                return new GenericPagedResponse<Door>(pageIndex: 0,
                    pageSize: 0,
                    totalCount: 0,
                    list: new List<Door>(),
                    hasNext: false,
                    hasPrev: false);
            // Door, MonitoredDoor and UnmanagedDoor are tried in that order; the next kind is
            // queried only when the page of the previous kind came back empty.
            default:
                var doorQuery = sortedAndFiltered.Where(a => a is Door).Select(a => a as Door).WhereNotNull();
                var monitoredDoorsQuery = sortedAndFiltered.Where(a => a is MonitoredDoor).Select(a => a as MonitoredDoor)
                    .WhereNotNull();
                var unmanagedDoorsQuery = sortedAndFiltered.Where(a => a is UnmanagedDoor).Select(a => a as UnmanagedDoor).WhereNotNull();
                // Each kind has its own count, so totalCount and hasNext in the response describe
                // only the kind whose page is returned.
                var doorCount = await doorQuery.CountAsync(ct);
                var doorList = await doorQuery.getPage(request, ref doorCount)
                    .Select(a => new
                    {
                        data = a,
                        status = _statusTracker.GetChild(session.TenantId,
                            StatusEntityCategory.Panel,
                            a.ParentPanelId, StatusEntityCategory.Door,a.IndexOnPanel ?? a.Id) as DoorStatusEntity
                    })
                    .ToListAsync(ct);
                doorList.ForEach(a => a.data.Status = a.status);
                // An empty Door page, whether from no Door rows or a page index past their end,
                // moves on to the monitored doors with the same page request.
                if (0 == doorList.Count)
                {
                    var monitoredDoorCount = await monitoredDoorsQuery.CountAsync(ct);
                    var monitoredDoorList = await monitoredDoorsQuery.getPage(request, ref monitoredDoorCount)
                        .Select(a => new
                        {
                            data = a,
                            status = _statusTracker.GetChild(session.TenantId,
                                    StatusEntityCategory.Panel,
                                    a.ParentPanelId, StatusEntityCategory.Door,a.IndexOnPanel ?? a.Id) as
                                DoorStatusEntity
                        })
                        .ToListAsync(ct);
                    monitoredDoorList.ForEach(a => a.data.Status = a.status);
                    // Likewise an empty MonitoredDoor page moves on to unmanaged doors, which are
                    // returned even when that page is empty too.
                    if (0 == monitoredDoorList.Count)
                    {
                        var unmanagedDoorCount = await unmanagedDoorsQuery.CountAsync(ct);
                        var unmanagedDoorList = await unmanagedDoorsQuery.getPage(request, ref unmanagedDoorCount)
                            .Select(a => new
                            {
                                data = a,
                                status = _statusTracker.GetChild(session.TenantId,
                                    StatusEntityCategory.Panel,
                                    a.ParentPanelId, StatusEntityCategory.Door,a.IndexOnPanel ?? a.Id) as
                                    DoorStatusEntity
                            })
                            .ToListAsync(ct);
                        unmanagedDoorList.ForEach(a => a.data.Status = a.status);
                        return new GenericPagedResponse<Door>(
                            hasNext: unmanagedDoorCount > unmanagedDoorList.Count + request.PageSize * request.PageIndex,
                            hasPrev: 0 < request.PageIndex,
                            totalCount: unmanagedDoorCount, list: unmanagedDoorList.Select(a => a.data).ToList(), request.PageIndex, request.PageSize);
                    }
                    return new GenericPagedResponse<Door>(
                        hasNext: monitoredDoorCount > monitoredDoorList.Count + request.PageSize * request.PageIndex,
                        hasPrev: 0 < request.PageIndex,
                        totalCount: monitoredDoorCount, list: monitoredDoorList.Select(a => a.data).ToList(), request.PageIndex, request.PageSize);
                }

                // Reached only when the Door page has rows, so monitored and unmanaged doors are
                // never counted or mixed into this response.
                return new GenericPagedResponse<Door>(
                    hasNext: doorCount > doorList.Count + request.PageSize * request.PageIndex,
                    hasPrev: 0 < request.PageIndex,
                    totalCount: doorCount, list: doorList.Select(a => a.data).ToList(), request.PageIndex, request.PageSize);
        }
    }
}
