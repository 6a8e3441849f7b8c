/*
 * Handles a request to lock, unlock or time-unlock elevator floors. It picks floors either for a
 * whole site (route siteId) or from the listed FloorIds, keeping only floors that are not
 * soft-deleted and that the session is permitted to manage. The chosen floors are grouped by their
 * panel's MAC address, and each floor is turned into a relay number. One override call goes out
 * for all panels, then one admin activity is recorded per floor and saved. The response echoes the
 * override type, time-zone mode and the same panel-to-relay map.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// The same permission is passed to FilterFloorByPermission below, so a change here should
        /// be mirrored in both queries.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Floor)]
        [HttpPost("/api/PanelCommands/OverrideFloor")]
        [HttpPost("/api/PanelCommands/{siteId}/OverrideFloor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideFloorResponse>> OverrideFloor([FromRoute] int? siteId, [FromBody] OverrideFloor request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            if (!ValidateModelState(out var result))
                return result;

            // Nothing runs against the database yet; both branches below extend this query. It
            // skips soft-deleted sites and panels and keeps only elevator panels.
            var siteElevatorPanels = db.Sites
                                            .Include(s => s.Panels)
                                                .ThenInclude(p => ((ElevatorPanel)p).Elevators)
                                                    .ThenInclude(e => e.Floors)
                                        .FilterSoftDeleted()
                                        .SelectMany(s => s.Panels)
                                        .Where(t => t is ElevatorPanel)
                                        .Select(a => (ElevatorPanel)a)
                                        .FilterSoftDeleted();

            Dictionary<string, List<Floor>> map;
            // When the route carries a siteId, it takes precedence and request.FloorIds is ignored
            // entirely.
            if (siteId.HasValue)
            {
                var floors = await siteElevatorPanels
                                            .Where(a => a.SiteId == siteId)
                                            .SelectMany(a => a.Elevators)
                                            .FilterSoftDeleted()
                                            .SelectMany(a => a.Floors)
                                            .Include(a => a.Parent)
                                                .ThenInclude(a => a.ParentPanel)
                                            .FilterFloorByPermission(session, Permissions.Override_Floor)
                                            .FilterSoftDeleted()
                                            .ToListAsync();

                // Include above loads Parent.ParentPanel so the MAC address is available here.
                // Floors from different elevators on the same panel fall into one list.
                map = floors
                        .GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                        .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else if (request.FloorIds?.Count > 0)
            {
                var floorsIds = request.FloorIds.ToArray();
                var floors = await siteElevatorPanels
                                                .SelectMany(a => a.Elevators)
                                                .FilterSoftDeleted()
                                                .SelectMany(a => a.Floors)
                                                .FilterSoftDeleted()
                                                .Include(a => a.Parent)
                                                    .ThenInclude(a => a.ParentPanel)
                                                .FilterFloorByPermission(session, Permissions.Override_Floor)
                                                .Where(a => floorsIds.Contains(a.Id))
                                                .FilterSoftDeleted()
                                                .ToListAsync();

                map = floors
                        .GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                        .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrFloorRequired, new[] { "SiteId", "FloorIds" }));

            // This covers a site with no permitted floors as well as FloorIds that all got
            // filtered out.
            if (map.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.FloorsRequired));

            // The relay number is (ExpanderIndex - 1) * 8 + RelayIndex; for example, expander 2
            // and relay 3 give 8 + 3 = 11. The command is issued before any activity is recorded
            // or saved.
            _webLink.OverrideFloors(session.TenantId, map.ToDictionary(a => a.Key, a => a.Value.Select(b => ((b.ExpanderIndex - 1) * 8) + (b.RelayIndex)).ToList()), request.TimeZoneMode, request.OverrideType, request.Minutes);

            foreach (var p in map)
            {
                foreach (var floor in p.Value)
                {
                    // The switch has no default, so any other OverrideType value records no
                    // activity for that floor.
                    switch (request.OverrideType)
                    {
                        case OverrideTypes.Resume:
                            _adminActivityFactory.Create(db, floor.Parent, ProtectorNet.CommonActors.ActivityType.OverrideFloorResume, floor, request.TimeZoneMode.ToString());
                            break;
                        case OverrideTypes.Schedule:
                            _adminActivityFactory.Create(db, floor.Parent, ProtectorNet.CommonActors.ActivityType.OverrideFloorAuto, floor, request.TimeZoneMode.ToString());
                            break;
                        case OverrideTypes.Time:
                            // Only the timed override records the Minutes value alongside the
                            // time-zone mode.
                            _adminActivityFactory.Create(db, floor.Parent, ProtectorNet.CommonActors.ActivityType.OverrideFloorTimed, floor, request.TimeZoneMode.ToString(), request.Minutes.ToString());
                            break;
                    }
                }
            }

            // Commits the changes made through db in the loop above in a single save.
            await db.SaveChangesAsync();

            // The relay map is rebuilt with the same formula as the command call, so the two must
            // be kept identical for the response to match what was sent.
            return new OkObjectResult(new OverrideFloorResponse(request.OverrideType, request.TimeZoneMode, map.ToDictionary(a => a.Key, a => a.Value.Select(b => ((b.ExpanderIndex - 1) * 8) + (b.RelayIndex)).ToList())));
        }
    }
}
