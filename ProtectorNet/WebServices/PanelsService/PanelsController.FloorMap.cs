/*
 * Returns the relay map for one elevator panel. It narrows panels to those on undeleted sites that
 * the admin session may see and that are themselves undeleted, then keeps only elevator panels and
 * matches the route id. It then loads that panel's undeleted elevators with their floors before
 * building the map.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// Callers may authenticate with any of the three listed schemes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Elevator Floor Map -- Returns the elevator relay panel map for a panel.
        /// </summary>
        /// <param name="id">The id of the panel to retrieve a record for.</param>
        [HttpGet("/api/Panels/{id}/FloorMap")]
        public async Task<ActionResult<GenericFindResponse<ElevatorRelayMap>>> FindElevatorFloorMap([FromRoute] int id)
        {
            using (var db = await GetDb())
            {
                // The session feeds the permission filter applied to panels.
                var session = await GetAdminSession();

                var panels = db.Sites
                .FilterSoftDeleted()
                .SelectMany(s => s.Panels)
                .FilterActorByPermission(session, Permissions.View_Panels)
                .FilterSoftDeleted();
                // A panel with this id that is not an ElevatorPanel is treated as not found.
                var elevatorPanels = panels
                    .Where(t => t is ElevatorPanel)
                    .Select(t => (ElevatorPanel)t);
                var record = await elevatorPanels
                    .FirstOrDefaultAsync(a => a.Id == id);

                if (record == null)
                {
                    // The 404 body is the requested id.
                    return new NotFoundObjectResult(id);
                }

                var elevators = await db.Elevators
                .FilterSoftDeleted()
                .Include(e => e.Floors)
                .Where(e => e.ParentPanelId == record.Id)
                .ToListAsync();
                // Replaces the panel's Elevators with this filtered list, floors included.
                record.Elevators = elevators;

                var floorMap = record.CreateRelayMap(false);
                return new OkObjectResult(new GenericFindResponse<ElevatorRelayMap>(floorMap));
            }
        }
    }
}
