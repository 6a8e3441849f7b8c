/*
 * Handles a POST that issues a manual unlock (pulse) to unmanaged doors, chosen either by site or
 * by a list of door ids in the body. It loads the matching doors the admin may read under the
 * panel-commands permission and groups them by the MAC address of their parent panel. It sends
 * each panel's door indices to the web link, records one admin activity per door, saves, and
 * returns the same panel-to-indices map.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Lang;
using static ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController
    {
        [HttpPost, Route("PulseUnmanagedDoor")]
        [Authorize(AuthenticationSchemes = AuthenticationSchemes.Cookies + "," + AuthenticationSchemes.ApiKey)]
        [ServiceDescription("Unlock Unmanaged Doors", "Perform manual unlock on siteId with all assigned 3DES Locks")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(PulseDoorResponse))]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        public async Task<ActionResult<PulseDoorResponse>> PulseUnmanagedDoor(int? siteId, [FromBody] PulseUnmanagedDoor request)
        {
            var db = await GetDb();
            var adminSession = await GetAdminSession();

            // Base query over the panels of sites that are not soft-deleted. Doors and their
            // parent panels are loaded so that ParentPanel.PanelMacAddress is available for
            // grouping later.
            var panels = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels)
                .Include(a => a.Doors).ThenInclude(a => a.ParentPanel)
                .FilterSoftDeleted();

            List<UnmanagedDoor> doors;

            // When siteId is given, it takes precedence and any DoorIds in the body are not
            // consulted.
            if (siteId is not null)
            {
                doors = await panels.Where(a => a.SiteId == siteId)
                    .Where(t => t is IOPanel).Select(a => (IOPanel)a).Is<IOPanel>().PRS<IOPanel>()
                    .SelectMany(a => a.Doors)
                    .Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a)
                    .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(adminSession,
                        Utilities.Constants.PermissionGroups.PanelCommands.Read)
                    .FilterSoftDeleted()
                    .ToListAsync();
            }
            else if (request.DoorIds is not null && request.DoorIds.Count > 0)
            {
                // Ids that do not match, are not permitted or are soft-deleted are dropped
                // silently rather than reported.
                var doorIds = request.DoorIds.ToArray();
                doors = await panels
                    .Where(t => t is IOPanel).Select(a => (IOPanel)a).Is<IOPanel>().PRS<IOPanel>()
                    .SelectMany(a => a.Doors)
                    .Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a)
                    .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(adminSession,
                        Utilities.Constants.PermissionGroups.PanelCommands.Read)
                    .Where(a => doorIds.Contains(a.Id))
                    .FilterSoftDeleted()
                    .ToListAsync();
            }
            else
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrDoorRequired, new string[] { "SiteId", nameof(request.DoorIds) }));

            // For example, doors d1 and d2 on panel A and d3 on panel B give {A: [d1, d2], B:
            // [d3]}.
            var doorsByPanel = doors.GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

            // When no permitted doors match, an error is returned before any command is sent or
            // any activity is logged.
            if (doorsByPanel.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.DoorsRequired));

            // Doors without an IndexOnPanel are left out of the command. A panel whose doors all
            // lack an index still gets an entry with an empty list.
            _webLink.PulseUnmanagedDoors(adminSession.TenantId, adminSession,
                doorsByPanel.ToDictionary(a => a.Key,
                    a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList()));

            foreach (var panelDoors in doorsByPanel)
            {
                // An activity is created for every grouped door, including those with no index
                // that were not part of the command.
                foreach (var door in panelDoors.Value)
                    _adminActivityFactory.Create(db, door, ActivityType.PulseDoor);
            }

            // Activities are saved only after the command has been handed to the web link.
            await db.SaveChangesAsync();

            // This uses the same projection as the command, so the response lists exactly the
            // indices that were sent.
            var unlockedPanelDoorIndices = doorsByPanel.ToDictionary(a => a.Key,
                a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList());

            return new OkObjectResult(new PulseDoorResponse(unlockedPanelDoorIndices));
        }
    }
}
