/*
 * Returns one door's live status: the door is found through non-deleted sites and door panels the
 * administrator may view, then its status is read from the tracker under its parent panel. Either
 * lookup failing gives not-found.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Query door status by door Id
        /// </summary>
        /// <param name="id">door Id</param>
        [HttpGet("/api/Doors/{id}/Status")]
        public async Task<IActionResult> QueryDoorStatus([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var adminSession = await GetAdminSession();
            // Soft-delete filtering runs on sites, panels and doors in turn, so a live door under
            // a deleted panel or site is not found; the id match comes after the permission
            // filter.
            var door = await db.Sites
                .FilterSoftDeleted()
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.ParentPanel)
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors)
                .Where(t => t is Door)
                .Select(a => (Door)a)
                .FilterDevicesByPermission<Door, HardwarePanel>(adminSession, Permissions.View_Doors)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id, ct);

            if (door == null)
                return ReturnNotFoundError(nameof(id),id);

            // Doors with an IndexOnPanel use that index as key unless they are ASSA ABLOY lock doors;
            // those, and doors without an index, use their Id.
            var localIndex =  door is { IndexOnPanel: { } } && door.DoorType is not DoorType.AssaLock ?  door.IndexOnPanel.Value : door.Id ;

            // A missing entry and one that is not a DoorStatusEntity both count as not found.
            if (_statusTracker.GetChild(adminSession.TenantId,
                    StatusEntityCategory.Panel,
                    door.ParentPanelId,
                    StatusEntityCategory.Door,
                    localIndex) is not DoorStatusEntity doorStatusEntity)
                return ReturnNotFoundError(nameof(id),id);

            return Ok(doorStatusEntity);
        }
    }
}
