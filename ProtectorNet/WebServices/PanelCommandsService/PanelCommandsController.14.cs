/*
 * Two POST endpoints send a resume signal for overridden elevator floors and unmanaged doors. Each
 * picks its targets from a site id or from an id list in the body, and the site id wins when both
 * are given. It drops soft-deleted records and any target the admin session lacks the needed
 * permission for, then groups what is left by the owning panel's MAC address. The grouped relay
 * numbers go to the web link, one admin activity is recorded per target, changes are saved once,
 * and the same MAC-to-relay map is returned.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CustomActions;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.FormValidation;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.ThreadTasks;

namespace ProtectorNet.WebServices.PanelCommandsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
public partial class PanelCommandsController : SydeRo
{
    /// <summary>
    /// Resume the floor that is overridden.
    /// </summary>
    /// <param name="siteId">Conditional parameter; Either specify this parameter or floor ids as part of the request body.</param>
    /// <param name="request">Floor ids as array; You must specify either floor id or site id.</param>
    /// <returns>Floors for which the resume signal was sent.</returns>
    [HttpPost("floors/resume")]
    [ProducesResponseType(typeof(ResumeFloorResponse), 200)]
    [ProducesResponseType(typeof(ErrorResponse), 400)]
    [ProducesResponseType(typeof(ErrorResponse), 404)]
    [EndpointSummary("Resume floors")]
    [EndpointDescription("Resume a floor that is overridden from HomeControl.")]
    [ServiceBehavior(ServiceBehaviorType.AcceptsCompany, CustomActionTargetType.DoorAccess)]
    [ServiceBehavior(ServiceBehaviorType.TenantWrite)]
    public async Task<ActionResult<ResumeFloorResponse>> Resume([FromQuery] int? siteId, [FromBody] ResumeFloor request)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        // This is only a composed query; each branch below adds its own filters before it runs.
        // The include path loads each floor's parent elevator and that elevator's panel, which the
        // grouping step reads.
        var panels = db.Sites.Include("Panels.Elevators.Floors.Parent.ParentPanel")
            .FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .Where(a => a is ElevatorPanel)
            .Select(a => (ElevatorPanel)a)
            .FilterSoftDeleted();
        Dictionary<string, List<Floor>> floorData;
        // When siteId is present, FloorIds in the body is ignored entirely.
        if (siteId.HasValue)
        {
            // The permission filter checks EditFloor against each floor's id and its panel's
            // partition. Floors the session may not edit are dropped silently, with no error.
            var floors = await panels
                .Where(a => a.SiteId == siteId)
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e => e.Id,
                    Permissions.EditFloor)
                .ToListAsync();
            // Keys are panel MAC addresses, so each panel gets one list of floors. The cast throws
            // if a floor's panel is not a HardwarePanel.
            floorData = floors.GroupBy(a => ((HardwarePanel)a.Parent.ParentPanel).PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
        }
        else if (request.FloorIds != null && request.FloorIds.Count > 0)
        {
            // The ids are copied into a local array that the query's Contains filter reads.
            var floorsIds = request.FloorIds.ToArray();
            var floors = await panels
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .Where(a => floorsIds.Contains(a.Id))
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e => e.Id,
                    Permissions.EditFloor)
                .ToListAsync();
            floorData = floors.GroupBy(a => ((HardwarePanel)a.Parent.ParentPanel).PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
        }
        else
        {
            // Neither a site nor a non-empty id list was given, so a validation error naming both
            // fields is returned.
            var validationError = await ReturnValidationError(request, 
                new [] { new ValidationResult(Validation.SiteOrFloorRequired, new [] { "SiteId", "FloorIds" }) });
            return (ActionResult<ResumeFloorResponse>)validationError;
        }

        // An empty map means the site has no visible floors, none of the ids matched, or
        // permission removed them all. In that case nothing is sent or logged.
        if (floorData.Count == 0)
        {
            var validationError = await ReturnValidationError(request, 
                new[] { new ValidationResult(Validation.FloorsRequired) });
            return (ActionResult<ResumeFloorResponse>)validationError;
        }
        
        // Each floor becomes a relay number of (ExpanderIndex - 1) * 8 + RelayIndex, which allows
        // eight relays per expander. For example, expander 2 with relay 3 gives 8 + 3 = 11. The
        // signal is sent before any activity is saved.
        _webLink.ResumeOverriddenFloors(session.TenantId, session, floorData.ToDictionary(a => a.Key,
            a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList()));
        
        foreach(var floorWithMacAddress in floorData)
        foreach (var floor in floorWithMacAddress.Value)
            _adminActivityFactory.Create(db, floor, ActivityType.OverrideFloorResume);
        await db.SaveChangesAsync();

        // The response recomputes the same relay numbers, so callers see exactly what was sent to
        // each panel.
        return new OkObjectResult(new ResumeFloorResponse(floorData.ToDictionary(a => a.Key,
            a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList())));
    }

    /// <summary>
    /// Resume the door that is overridden.
    /// </summary>
    /// <param name="siteId">Conditional parameter; Either specify this parameter or door ids as part of the request body.</param>
    /// <param name="request">Door ids as array; You must specify either door id or site id.</param>
    /// <returns>Doors for which the resume signal was sent.</returns>
    [HttpPost("doors/unmanaged/resume")]
    [ProducesResponseType(typeof(ResumeDoorResponse), 200)]
    [ProducesResponseType(typeof(ErrorResponse), 400)]
    [ProducesResponseType(typeof(ErrorResponse), 404)]
    [EndpointSummary("Resume unmanaged doors")]
    [EndpointDescription("Resume an unmanaged door that is overridden from HomeControl.")]
    [ServiceBehavior(ServiceBehaviorType.AcceptsCompany, CustomActionTargetType.DoorAccess)]
    [ServiceBehavior(ServiceBehaviorType.TenantWrite)]
    [RequireIProFeature(FeatureFlagList.UnmanagedDoors)]
    public async Task<ActionResult<ResumeDoorResponse>> Resume([FromQuery] int? siteId, [FromBody] ResumeUnmanagedDoor request)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();
        // Only elevator, Allegion and GlobalCache panels are searched for unmanaged doors.
        var panels = db.Sites.Include("Panels.UnmanagedDoors")
            .SelectMany(a => a.Panels)
            .Where(a => a is ElevatorPanel || a is AllegionPanel || a is GlobalCachePanel)
            .FilterSoftDeleted();
        Dictionary<string, List<UnmanagedDoor>> doorData;
        if (siteId.HasValue)
        {
            // Permission here uses the door's own PartitionId and UnmanagedDoorTrigger, not the
            // panel's partition.
            var doors = await panels
                .Where(a => a.SiteId == siteId)
                .SelectMany(a => a.UnmanagedDoors)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.PartitionId, e => e.Id,
                    Permissions.UnmanagedDoorTrigger)
                .ToListAsync();
            // Doors are grouped by their parent panel's MAC address, one list per panel.
            doorData = doors.GroupBy(a => a.Parent.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
        }
        else if (request.DoorIds != null && request.DoorIds.Count > 0)
        {
            var doorIds = request.DoorIds.ToArray();
            // Despite its name, this variable holds unmanaged doors that match the requested ids.
            var floors = await panels
                .SelectMany(a => a.UnmanagedDoors)
                .FilterSoftDeleted()
                .Where(a => doorIds.Contains(a.Id))
                .FilterActorByPermission(session, e => e.PartitionId, e => e.Id,
                    Permissions.UnmanagedDoorTrigger)
                .ToListAsync();
            doorData = floors.GroupBy(a => a.Parent.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
        }
        else
        {
            // The site id and the door id list were both missing or empty, so both fields are
            // reported in the error.
            var validationError = await ReturnValidationError(request, 
                new [] { new ValidationResult(Validation.SiteOrDoorRequired, new [] { "SiteId", "DoorIds" }) });
            return (ActionResult<ResumeDoorResponse>)validationError;
        }
        
        // An empty door set returns the same FloorsRequired message that the floor endpoint uses.
        if (doorData.Count == 0)
        {
            var validationError = await ReturnValidationError(request, 
                new[] { new ValidationResult(Validation.FloorsRequired) });
            return (ActionResult<ResumeDoorResponse>)validationError;
        }
        
        // Doors are sent by their DoorRelayIndex as stored, with no expander arithmetic.
        _webLink.ResumeOverriddenDoors(session.TenantId, session, doorData.ToDictionary(a => a.Key,
            a => a.Value.Select(b => b.DoorRelayIndex).ToList()));
        
        foreach(var floorWithMacAddress in doorData)
        foreach (var floor in floorWithMacAddress.Value)
            _adminActivityFactory.Create(db, floor, ActivityType.OverrideDoorResume);
        await db.SaveChangesAsync();
        
        // The response mirrors the map of MAC address to relay indexes that was passed to the web
        // link.
        return new OkObjectResult(new ResumeDoorResponse(doorData.ToDictionary(a => a.Key,
            a => a.Value.Select(b => b.DoorRelayIndex).ToList())));
    }
}
