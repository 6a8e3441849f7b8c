/*
 * Looks up one door by id and returns it wrapped in a GenericFindResponse typed to its runtime
 * subtype. The query walks from sites that are not soft-deleted through their panels to their
 * doors, skipping soft-deleted panels and doors and applying FilterDevicesByPermission with the
 * admin session. Both readers are eager-loaded with their ReaderAction and ReaderTSAction0 through
 * ReaderTSAction4. A Door gets its readers normalised, a MonitoredDoor gets its input loaded in a
 * second query, and an UnmanagedDoor is returned as loaded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.DoorsService
{

    public partial class DoorsController : SydeRo
    {

        /// <summary>
        /// Get a Door By Id
        /// </summary>
        [HttpGet("/api/Doors/{Id}")]
        public async Task<ActionResult<GenericFindResponse<DoorBase>>> Get([FromRoute] int id)
        {
            var db = await GetDb();
            // The session must be fetched before the query because FilterDevicesByPermission needs
            // it, together with the combined ManageDoors and ManageSchedules flags.
            var session = await GetAdminSession();
            var record = await db.Sites.FilterSoftDeleted()
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderAction)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction0)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction1)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction2)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction3)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction4)

                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderAction)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction0)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction1)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction2)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction3)
                .Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction4)
                .SelectMany(a => a.Panels).FilterSoftDeleted().SelectMany(a => a.Doors)
                .FilterDevicesByPermission(session, Permissions.ManageDoors | Permissions.ManageSchedules)
                .FilterSoftDeleted()
                .Where(a => a.Id == id).FirstOrDefaultAsync();
            // A missing id, and a door the filters exclude, both end up here and return 404 with
            // the requested id as the body.
            if (record == null) return new NotFoundObjectResult(id);
            if (record is Door) {
                var doorRecord = (record as Door)!;
                // A missing or soft-deleted reader is replaced by a new, unsaved Reader, so the
                // response always carries both reader objects and the assignments below cannot hit
                // a null reference.
                if (doorRecord.InsideReader == null || doorRecord.InsideReader.DeletedOn != null) doorRecord.InsideReader = new Reader();
                if (doorRecord.OutsideReader == null || doorRecord.OutsideReader.DeletedOn != null) doorRecord.OutsideReader = new Reader();
                // The door's area ids are copied onto its readers, so each reader object in the
                // response shows the area on its side of the door.
                doorRecord.InsideReader.AreaId = doorRecord.InsideAreaId;
                doorRecord.OutsideReader.AreaId = doorRecord.OutsideAreaId;
                return new OkObjectResult(new GenericFindResponse<Door>(doorRecord));
            }
            if (record is MonitoredDoor) {
                // The include chain does not load Input, so it is fetched by InputId as an
                // IOInputConfiguration; if no row matches, Input is left null despite the
                // null-forgiving operator.
                var monitoredDoor = (record as MonitoredDoor)!;
                (monitoredDoor as MonitoredDoor)!.Input = (await db.InputConfigurationItems.OfType<IOInputConfiguration>().Where(a => a.Id == monitoredDoor.InputId).FirstOrDefaultAsync())!;
                return new OkObjectResult(new GenericFindResponse<MonitoredDoor>(monitoredDoor));
            }
            if (record is UnmanagedDoor) {
                var unmanagedDoor = (record as UnmanagedDoor)!;
                return new OkObjectResult(new GenericFindResponse<UnmanagedDoor>(unmanagedDoor));
            }
            
            // Reached only when the record exists but is none of the three handled subtypes.
            return await ReturnValidationError(id, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.DoorNotFound));

        }
    }
}
