/*
 * Handles a POST that pulses (momentarily unlocks) doors and Schlage locks the admin may both view
 * and unlock. Targets come either from a whole site or from an explicit list of door ids. Panel
 * doors are grouped by their parent panel's MAC address and sent as one pulse command, with an
 * unlock activity logged for each door. Each lock is unlocked through the engage gateway, and the
 * logged activities are saved before the response returns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.CommonValidators.Interface;
using ProtectorNet.Db;
using ProtectorNet.DeviceDriver;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.Controllers;
using ProtectorNet.WebAPI.Common.Models.Door;
using ProtectorNet.WebAPI.Common.Models.PanelCommands;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelCommandsService;

public partial class PanelCommandsController
    : SydeRo
{
    [Route("pulse-door")]
    [HttpPost]
    public async Task<ActionResult<PulseDoorResponse>> PulseDoor([FromBody] PulseDoor request, int? siteId)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // Despite the name, this holds the non-deleted panels of non-deleted sites, and both
        // branches below start from it.
        var sites = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

        Dictionary<string, List<Door>> doorByParentPanelMac;
        Dictionary<string, string> schLocks = new();

        // siteId takes precedence, so when both siteId and DoorIds are given, DoorIds is ignored.
        if (siteId.HasValue)
        {
            var doors = await sites.Where(a => a.SiteId == siteId).Where(p => p is DoorPanel).Select(a => (DoorPanel)a).SelectMany(a => a.Doors).Include(e => e.ParentPanel)
                .Where(a => a is Door).Select(a => (Door)a).FilterDevicesByPermission(session, Permissions.View | Permissions.Unlock).FilterSoftDeleted().ToListAsync();
            doorByParentPanelMac = doors.GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
            // The key joins gateway serial and link id, e.g. serial "G1" and link 7 give "G1:7"
            // mapped to 7, so the same link id under different gateways stays distinct.
            schLocks = await db.SchlageLocks.Where(a => a.ParentPanel.SiteId == siteId)
                .FilterDevicesByPermission(session, Permissions.View | Permissions.Unlock).FilterSoftDeleted()
                .ToDictionaryAsync(a => a.GatewaySerialNumber + ":" + a.LinkId, a => a.LinkId);
        }
        else if (request.DoorIds is not null && request.DoorIds.Count > 0)
        {
            // The ids are copied once into an array that both the door query and the lock query
            // reuse.
            var doorIds = request.DoorIds.ToArray();

            var doors = await sites.Where(p => p is DoorPanel).SelectMany(a => ((DoorPanel)a).Doors).Include(e => e.ParentPanel).Where(a => a is Door).Select(a => (Door)a)
                .FilterDevicesByPermission(session, Permissions.View | Permissions.Unlock).Where(a => doorIds.Contains(a.Id)).FilterSoftDeleted().ToListAsync();
            doorByParentPanelMac = doors.GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.ToList());
            // Locks are matched on their own Id against the same door id list, so one list can
            // select both panel doors and locks.
            schLocks = await db.SchlageLocks.Where(a => doorIds.Contains(a.Id))
                .FilterDevicesByPermission(session, Permissions.View | Permissions.Unlock).FilterSoftDeleted().ToDictionaryAsync(a => a.GatewaySerialNumber + ":" + a.LinkId, a => a.LinkId);
        }
        else
        {
            return await ReturnValidationError(request,
                new ValidationResult(Validation.SiteOrDoorRequired, new[] { "SiteId", "DoorIds" }));
        }

        // Both collections can be empty even with valid input, once permission and soft-delete
        // filtering removes every match.
        if (doorByParentPanelMac.Count == 0 && schLocks.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.DoorsRequired));
        }

        // Doors without an IndexOnPanel are left out of the command but are still logged as
        // unlocked below.
        _webLink.PulseDoors(session.TenantId, session, doorByParentPanelMac.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList()));

        foreach (var group in doorByParentPanelMac)
        {
            foreach (var door in group.Value)
            {
                // Log a Door Unlocked activity
                _adminActivityFactory.Create(db, door, ActivityType.UnlockDoor);
            }
        }

        foreach (var item in schLocks)
        {
            // Send Unlock to SchLage Locks
            if (_engageLink.Gateway is null)
            {
                continue; // No gateway to send to so continue on
            }
            // Each unlock runs on a background task that is not awaited, so the response does not
            // wait for the locks.
            _ = Task.Run(async () => await _engageLink.Gateway.Unlock(item.Value, session.TenantId));
        }

        // Commit any changes.
        await db.SaveChangesAsync();

        // The response repeats the MAC-to-index map sent to the panels; locks are not reported.
        return new OkObjectResult(new PulseDoorResponse(doorByParentPanelMac.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList())));
    }
}
