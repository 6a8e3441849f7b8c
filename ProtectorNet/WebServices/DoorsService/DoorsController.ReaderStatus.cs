/*
 * Returns one reader's live status only after proving the reader exists and the calling admin may
 * see it. Readers come from two sources, door panels and elevators, each with its own permission
 * filter, and are merged before the id lookup. The database query only gates access; the response
 * body comes from the status tracker.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {

        [HttpGet("/api/Readers/{id}/Status")]
        public async Task<IActionResult> QueryReaderStatus([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var hcsession = await GetAdminSession();

            var query = db.Readers
                // SECTION: INCLUDE RELATIONS
                .Include(e => e.ReaderAction)
                .Include(e => e.ReaderTSAction0)
                .Include(e => e.ReaderTSAction1)
                .Include(e => e.ReaderTSAction2)
                .Include(e => e.ReaderTSAction3)
                .Include(e => e.ReaderTSAction4)
                // !SECTION
                .FilterSoftDeleted()
                .FilterDoorReaderByPermission(hcsession, Permissions.View_Doors)
                .Where(e => e.ParentPanel is DoorPanel && e.ParentPanel.DeletedOn == null);

            // Elevator readers are checked with FilterDevicesByPermission on the elevator, not the
            // reader filter. ReaderId != null drops elevators without a reader before projecting
            // to Reader.
            var relatedReaders = db.Elevators
                .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderAction)
                .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction0)
                .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction1)
                .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction2)
                .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction3)
                .Include(e => e.Reader)
                    .ThenInclude(e => e.ReaderTSAction4)
                .FilterSoftDeleted()
                .Where(e => e.ReaderId != null && e.ParentPanel.DeletedOn == null)
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(hcsession, Permissions.View_Elevators)
                .Select(e => e.Reader);

            // Union removes duplicates, so a reader reached both ways gives one row.
            query = query.Union(relatedReaders);

            // The id test applies to the merged set, so a match from either source counts.
            var model = await query.FirstOrDefaultAsync(e => e.Id == id, ct);

            if (model == null)
                return ReturnNotFoundError("id", id);

            // Status is keyed by tenant, parent panel id and the reader's index on that panel, not
            // by reader id. The as cast gives null for a missing child or one of another type.
            var readerStatus = _statusTracker.GetChild(hcsession.TenantId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, model.ParentPanelId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Reader, model.IndexOnPanel) as ReaderStatusEntity;
            if (readerStatus == null)
                return ReturnNotFoundError("id", id);

            return Ok(readerStatus);
        }
    }
}
