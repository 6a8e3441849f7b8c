/*
 * Handles DELETE requests for a door's inside or outside reader: the route suffix picks the side,
 * the door is looked up through live sites and panels the admin may modify, and the chosen reader
 * is logged, soft-deleted and detached from its access-point groups. All changes are written
 * together by one SaveChangesAsync call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract.Panel;
using ProtectorNet.Config.Abstract.Video;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.Events.Device;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Interfaces;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.AdminActivity;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        [HttpDelete("{id}/InsideReader"), HttpDelete("{id}/OutsideReader"), ProtectorNet.Auth.HASAuthorize(ProtectorNet.Db.Permissions.Modify)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteBothReader(int id)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                // Case-insensitive suffix test, so ".../7/insidereader" gives true and
                // ".../7/OutsideReader" gives false, which selects the outside reader.
                var readerDirection = Request.Path.Value.EndsWith("InsideReader", StringComparison.CurrentCultureIgnoreCase);
                var session = await GetAdminSession();
                // Keeps only door panels and Door entities that are not soft-deleted and that the
                // session may modify, so a missing or forbidden door yields null.
                var door = await db.Sites.FilterSoftDeleted().
                    SelectMany(a => a.Panels).
                    FilterSoftDeleted().
                    Where(t => t is DoorPanel).
                    SelectMany(a => a.Doors).
                    Where(t => t is Door).
                    FilterSoftDeleted().
                    FilterDevicesByPermission(session, Permissions.Modify).
                    Where(a => a.Id == id).
                    Include(a => a.InsideReader).
                    Include(a => a.OutsideReader).
                    FirstOrDefaultAsync();

                // Forbidden and nonexistent doors both end up here as 404.
                if (door == null)
                    return NotFound(id);

                var reader = readerDirection ? door.InsideReader : door.OutsideReader;
                // A door without a reader on the requested side returns a validation error rather
                // than 404.
                if (reader is null)
                    return await ReturnValidationError(id, new ValidationResult(Validation.ReaderNotFound));

                _adminActivityFactory.Create(db, reader, ProtectorNet.CommonActors.ActivityType.Deleted);
                reader.DoSoftDelete();

                // ToList snapshots the assignments so removing them from the context does not
                // change the sequence being iterated.
                var assignedToAPGs = reader.AssignedToGroups.ToList();
                foreach (var assignedToAPG in assignedToAPGs)
                    db.APGReaderAssignments.Remove(assignedToAPG);

                // Commits the activity record, the soft delete and the assignment removals in one
                // save.
                await db.SaveChangesAsync();
                return new OkObjectResult(new GenericDeleteResponse());

            }
        }
    }
}
