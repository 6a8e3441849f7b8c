/*
 * Serves three read-only panel endpoints: relay listing with live output states, the panel's
 * tracked status, and the action-plan triggers and map objects tied to the panel's inputs and
 * outputs. Each handler opens its own database context, reads the admin session, and finds the
 * panel through soft-delete and permission filters before doing anything else. Live state comes
 * from _statusTracker, keyed by the session's tenant, so it can be missing even when the panel row
 * exists.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ACETriggerType = ProtectorNet.ACE.Abstract.ACETriggerType;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices.PanelsService;

namespace ProtectorNet.WebServices.PanelsService;

public partial class PanelsController
{
    [HttpGet("/api/Panels/{id}/Relays")]
    [HttpGet("/api/Panels/{id}/Relays/ByPrivilege/{permission}")]
    public async Task<ActionResult<QueryPanelRelaysResponse<PanelRelayConfiguration>>> QueryPanelRelays(
        [FromRoute] int id, [FromRoute] Permissions? permission,
        [FromQuery] QueryPanelRelays request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Relays whose RelayUsageVal is 254 or 255 are left out of door and elevator panel
        // listings; IO panel listings do not use this list.
        var exclude = new List<byte>
        {
            (byte)IORelayUsage.Not_defined, (byte)IORelayUsage.Not_exist
        };
        // Only panels on sites that are not soft-deleted qualify, and the optional route
        // permission is passed alongside ViewPanel to the permission filter.
        var panel = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
            .FilterActorByPermission(session, Permissions.View_Panels, permission).Where(a => a.Id == id)
            .FirstOrDefaultAsync();
        if (panel is null)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PanelNotFound));
        var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);
        var relays = new List<PanelRelayConfiguration>();
        // When panel.Is().PRS() holds, relays are read from IORelayConfigurationItems, otherwise
        // from ODMRelayConfigurationItems. A panel that is none of the matched types keeps an
        // empty list.
        if (panel is DoorPanel or ElevatorPanel)
        {
            if (panel.Is().PRS())
                relays = await db.IORelayConfigurationItems
                    .Where(a => a.ParentPanelId == panel.Id && !exclude.Contains(a.RelayUsageVal)).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel)
                    .OfType<PanelRelayConfiguration>()
                    .ToListAsync();
            else
                relays = await db.ODMRelayConfigurationItems
                    .Where(a => a.ParentPanelId == panel.Id && !exclude.Contains(a.RelayUsageVal)).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel)
                    .OfType<PanelRelayConfiguration>()
                    .ToListAsync();
        }

        if (panel is IOPanel)
            relays = await db.IORelayConfigurationItems
                .Where(a => a.ParentPanelId == panel.Id).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel)
                .OfType<PanelRelayConfiguration>().ToListAsync();
        // state
        var state = new Dictionary<int, Dictionary<string, string>>();
        var panelStatus =
            _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, id);
        // If the tracker holds no status for the panel, the relays are still returned, but the
        // state map stays empty.
        if (panelStatus is not null)
        foreach (var relay in relays)
        {
            var index = relay.IndexOnPanel;
            // For these two models the status child index is shifted, so relay IndexOnPanel 3 is
            // looked up as output 67.
            if (panel.PanelModel == "PRS-Door-Master" || panel.PanelModel == "PRS-Door-Master-OSDP") index += 64;
            var children = panelStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Output,
                index, panel.PanelModel);
            // State is keyed by relay Id, not by index, so callers match it against Results by Id.
            state[relay.Id] = children.States.ToDictionary(e => e.Key, e => e.Value.Value);
        }
        
        return new OkObjectResult(new QueryPanelRelaysResponse<PanelRelayConfiguration>
        {
            Results = relays,
            State = state
        });
    }
    
    [HttpGet("/api/Panels/{id}/Status")]
    public async Task<IActionResult> QueryPanelStatus(
        [FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var panel = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels)
            .FirstOrDefaultAsync(e => e.Id == id, ct);
        if (panel is null) return ReturnNotFoundError(nameof(id), id)!;

        // An entry that is missing, or that is not a PanelStatusEntity, gets the same not-found
        // reply as an unknown or hidden panel.
        var status =
            _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, panel.Id) as PanelStatusEntity;
        if (status is null) return ReturnNotFoundError(nameof(id), id)!;
        return Ok(status);
    }

    [HttpGet("/api/Panels/{id}/Associations")]
    public async Task<IActionResult> QueryPanelAssociations(
        [FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        var panel = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels)
            .FirstOrDefaultAsync(e => e.Id == id, ct);
        if (panel is null) return ReturnNotFoundError(nameof(id), id)!;

        // Input and relay Ids are loaded into lists first, so the next two queries can test
        // membership with Contains.
        var inputIds = await db.InputConfigurationItems.Where(e => e.ParentPanelId == panel.Id)
            .Select(e => e.Id).ToListAsync();
        var outputIds = await db.RelayConfigurationItems.Where(e => e.ParentPanelId == panel.Id)
            .Select(e => e.Id).ToListAsync();

        // Disabled triggers are skipped. An enabled input or output trigger with no DeviceId
        // matches every panel and is reported with SourceId 0.
        var triggers = await db.ActionPlanTriggers.Where(e => !e.Disabled && (
                (e.TriggerType == ACETriggerType.Input &&
                 (e.DeviceId == null || inputIds.Contains(e.DeviceId.Value))) ||
                (e.TriggerType == ACETriggerType.Output &&
                 (e.DeviceId == null || outputIds.Contains(e.DeviceId.Value)))))
            .Select(e => new PanelAssociationView
            {
                Type = PanelAssociationType.ActionTrigger,
                Source = e.TriggerType == ACETriggerType.Input
                    ? StatusEntityCategory.Input
                    : StatusEntityCategory.Output,
                SourceId = e.DeviceId != null ? e.DeviceId.Value : 0,
                SourceName = e.Name,
                ActionId = e.ActionPlanId,
                ActionName = e.ActionPlan.Name,
                Details = e.State.ToString()
            })
            .ToListAsync();

        // Only map objects on maps whose DeletedOn is null are kept. The filter passes only Input
        // and Output types, so SourceId resolves to InputId or OutputId. For map rows, ActionId
        // carries the MapId.
        var mapObjects = await db.MapObjects.Where(e =>
                e.Map.DeletedOn == null && (
                    (e.Type == MapObjectType.Input && inputIds.Contains(e.InputId.Value)) ||
                    (e.Type == MapObjectType.Output && outputIds.Contains(e.OutputId.Value))))
            .Select(e => new PanelAssociationView
            {
                Type = PanelAssociationType.Map,
                Source = e.Type == MapObjectType.Input ? StatusEntityCategory.Input : StatusEntityCategory.Output,
                SourceId = e.Type == MapObjectType.Door
                    ? e.DoorId.Value
                    : e.Type == MapObjectType.Floor
                        ? e.FloorId.Value
                        : e.Type == MapObjectType.Camera
                            ? e.CameraId.Value
                            : e.Type == MapObjectType.Input
                                ? e.InputId.Value
                                : e.Type == MapObjectType.Output
                                    ? e.OutputId.Value
                                    : e.Type == MapObjectType.Area
                                        ? e.AreaId.Value
                                        : 0,
                SourceName = e.Map.Name,
                ActionId = e.MapId
            })
            .ToListAsync();

        // Union drops items that compare equal under PanelAssociationView's default equality.
        // Trigger rows come before map rows.
        return Ok(new QueryPanelAssociationsResponse
        {
            Results = triggers.Union(mapObjects).ToList()
        });
    }
}
