/*
 * Sets or clears a crisis level on doors, picking the doors either by the site in the route or by
 * the door ids in the body. If both are given, the site wins. The action first resolves the
 * requested level for the caller's customer. It then loads the non-deleted doors the caller may
 * manage and groups them by their panel's MAC address. It passes those groups to the web link,
 * records one admin activity per door and saves them in one batch. Finally it reports the door
 * indexes sent to each panel.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices.AuthenticationService;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{

    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")] // Users can access this interface
    public partial class PanelCommandsController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Override_Door_CrisisLevel)]
        [HttpPost("/api/PanelCommands/SetCrisisLevel")]
        [HttpPost("/api/PanelCommands/{siteId}/SetCrisisLevel")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<SetCrisisLevelOnDoorResponse>> SetCrisisLevel([FromRoute] int? siteId, [FromBody] SetCrisisLevelOnDoor request)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // The level is matched by number within the session's customer only. Clearing uses
            // level 0, so that level also needs a row here or the request fails validation.
            var crisisLevel = db.SecurityLevels.BindCustomer(session.CustomerId).Where(a => a.Level == request.CrisisLevel).FirstOrDefault();
            if (crisisLevel == null)
                return await ReturnValidationError(request, new[]{ new ValidationResult(Validation.CrisisLevelNotFound, new []{ nameof(SetCrisisLevelOnDoor.CrisisLevel)}) });

            // Both door queries start from panels on non-deleted sites, with deleted panels
            // removed as well.
            IQueryable<HardwarePanel> allPanels = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();
            Dictionary<string, List<Door>> doorsByPanels;
            if (siteId != null)
            {
                // This branch runs whenever a site id is routed, and any DoorIds in the body are
                // then ignored.
                var doors = (await allPanels.Where(t => t is DoorPanel)
                    .Select(a => (DoorPanel)a)
                    .Where(a => a.SiteId == siteId)
                    .SelectMany(a => a.Doors)
                    .Include(e => e.ParentPanel)
                    .Where(t => t is Door)
                    .Select(a => (Door)a)
                    .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Override_Door_CrisisLevel)
                    .FilterSoftDeleted()
                    .ToListAsync());

                // Each key is a panel MAC address and each value holds that panel's permitted
                // doors on the site.
                doorsByPanels = doors.GroupBy(a => a.ParentPanel.PanelMacAddress)
                                     .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else if (request.DoorIds?.Count > 0)
            {
                // The ids are copied to an array so the Contains filter below can run inside the
                // database query.
                var doorIds = request.DoorIds.ToArray();

                List<Door> doors = await allPanels.Where(t => t is DoorPanel)
                                                  .SelectMany(a => a.Doors)
                                                  .Include(e => e.ParentPanel)
                                                  .Where(t => t is Door)
                                                  .Select(a => (Door)a)
                                                  .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Override_Door_CrisisLevel)
                                                  .Where(a => doorIds.Contains(a.Id))
                                                  .FilterSoftDeleted()
                                                  .ToListAsync();

                doorsByPanels = doors.GroupBy(a => a.ParentPanel.PanelMacAddress)
                                     .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.SiteOrDoorRequired, new[] { "SiteId", nameof(SetCrisisLevelOnDoor.DoorIds) }) });


            // The map is empty when nothing survived the site, id, permission and soft-delete
            // filters.
            if (doorsByPanels.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.DoorsRequired) });

            // Doors with no IndexOnPanel are left out of the command sent to the panels, yet they
            // still get an activity entry below and count as fulfilled.
            _webLink.SetCrisisModeOnDoors(session.TenantId, doorsByPanels.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel != null).Select(b => (int)b.IndexOnPanel).ToList()), crisisLevel);

            foreach (var doorList in doorsByPanels)
                foreach (var door in doorList.Value)
                {
                    // Level 0 is logged as clearing crisis mode; any other level is logged as
                    // setting it, with the level attached.
                    if (crisisLevel.Level == 0)
                        _adminActivityFactory.Create<Door>(db, door, ActivityType.ResumeCrisisLevel);
                    else
                        _adminActivityFactory.Create(db, door, ActivityType.SetCrisisLevel, crisisLevel);
                }

            await db.SaveChangesAsync();

            // With five ids requested and three doors permitted, an error is returned even though
            // those three doors were already changed and logged. Duplicate ids inflate the
            // requested count the same way.
            if (request.DoorIds?.Count > 0)
            {
                int requestedCount = request.DoorIds.Count;
                int requestFulFilled = doorsByPanels.Sum(entry => entry.Value.Count);

                if (requestFulFilled < requestedCount)
                    return await ReturnValidationError(request, new[] { new ValidationResult("Some Doors Were Not Overriden due to Incorrect Permissions") });
            }

            // The response echoes the requested level and the same panel-to-index map that was
            // sent.
            return Ok(new SetCrisisLevelOnDoorResponse(request.CrisisLevel, doorsByPanels.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel != null).Select(b => (int)b.IndexOnPanel).ToList())));
        }
    }
}
