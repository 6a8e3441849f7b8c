/*
 * Finds a door by walking non-deleted sites and door panels and filtering by the admin session's
 * permissions, then either removes its inside or outside reader or reports the editor model name
 * for it. The delete records an admin activity, soft-deletes the reader, removes its group
 * assignments, evicts two cache entries and drops its status entry, and then one SaveChangesAsync
 * commits the database changes. A missing door gives 404, and a missing reader gives a validation
 * error.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Delete Reader assigned to door for currently authenticated user
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">
        /// The request is completed.
        ///</response>
        ///
        /// <response code="400">
        /// The request was not complete or a Validation on the request model error occured
        ///</response>
        /// <response code="404"> The door Id could not found</response>
        [HttpDelete("/api/Doors/{id}/InsideReader")]
        [HttpDelete("/api/Doors/{id}/OutsideReader")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Readers)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteReaderFromDoor([FromRoute] int id)
        {
            using MainDatabaseContext db = await GetDb();
            // Both delete routes share this method, so the side is taken from the path suffix, and
            // a path ending in "OutsideReader" gives false.
            bool isInside = Request.Path.Value!.EndsWith("InsideReader", StringComparison.CurrentCultureIgnoreCase);

            var session = await GetAdminSession();
            // A door the admin cannot edit is filtered out here and so gets the same 404 as a
            // missing door. Both readers are included so the chosen one can be read without
            // another query.
            var door = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors)
                .Where(t => t is Door)
                .FilterSoftDeleted()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                .Where(a => a.Id == id)
                .Include(a => a.InsideReader).ThenInclude(r => r.AssignedToGroups)
                .Include(a => a.OutsideReader).ThenInclude(r => r.AssignedToGroups)
                .FirstOrDefaultAsync();

            if (door == null) return new NotFoundObjectResult(id);

            var reader = isInside ? door.InsideReader : door.OutsideReader;

            if (reader == null)
                return await BaseController.ReturnValidationError(id, new ValidationResult(Validation.ReaderNotFound));

            // The activity is created before the soft delete and is saved by the same
            // SaveChangesAsync as the rest.
            _adminActivityFactory.Create(db, reader, CommonActors.ActivityType.Deleted);
            reader.DoSoftDelete();
            // The list is copied so the loop goes through a fixed list while the assignments are
            // removed.
            var groupsInWhichReaderIsAssigned = reader.AssignedToGroups.ToList();

            foreach (var groupsAssignment in groupsInWhichReaderIsAssigned)
            {
                db.APGReaderAssignments.Remove(groupsAssignment);
            }

            // Both keys are per tenant; for example, reader 7 on panel 3 clears "Comm::Reader::7"
            // and "Comm::DoorByReader::3::7".
            _cacheClient.Remove(session.TenantId, $"Comm::Reader::{reader.Id}");
            _cacheClient.Remove(session.TenantId, $"Comm::DoorByReader::{reader.ParentPanelId}::{reader.Id}");

            // The status entry sits under the parent panel and is found by the reader's index on
            // that panel, not by its id.
            _statusTracker.RemoveChildStatusEntity(session.TenantId, StatusEntityCategory.Panel, reader.ParentPanelId,
                StatusEntityCategory.Reader, reader.IndexOnPanel);

            // The cache and status removals above have already happened even if this save throws.
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }

        [HttpGet("api/door/type/{id}")]
        public async Task<IActionResult> GetDoorType([FromRoute] int id, CancellationToken ct = default)
        {
            using MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();
            // Here the permission filter asks for View | Manage rather than Edit, and runs after
            // the cast to Door.
            var door = await db.Sites.FilterSoftDeleted()
                .Include(a=>a.Panels)
                .ThenInclude(a=>a.Doors)
                .ThenInclude(a=>a.ParentPanel)
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors)
                .Where(t => t is Door)
                .Select(a => (Door)a)
                .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.View_Doors)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id, ct);

            if (door == null) return BaseController.ReturnNotFoundError(nameof(id), id);

            // Any door type other than EvoSaffire or TorneTra gets the default "doors".
            string modelName = "doors";
            if (door.DoorType == ProtectorNet.CommonActors.DoorType.EvoSaffire) modelName = "evoSaffire";
            else if (door.DoorType == ProtectorNet.CommonActors.DoorType.TorneTra) modelName = "torneTra";
            return Ok(modelName);

        }
    }

}
