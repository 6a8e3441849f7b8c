/*
 * Handles a PUT that updates one elevator. It loads the elevator through soft-delete and
 * permission filters, then binds the requested property changes onto it with custom checks on name
 * and camera integrator. When the camera integrator is among the properties and the admin may change it, it removes the
 * elevator's camera associations and clears the related cache entries. The admin activity record
 * is added to the same context before validation, so it is saved together with the elevator
 * changes. The elevator's cache entry is cleared only after a successful save.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using LinqKit;

namespace ProtectorNet.WebServices.ElevatorsService
{
    public partial class ElevatorController : SydeRo
    {
        /// <summary>
        ///   <para>Modifies the selected elevator device</para>
        /// </summary>
        /// <response code="200">Partial Operation was Successful</response>
        /// <response code="400">The respective parameter is out of scope if in Query or the request body is malformed</response>
        /// <response code="401">Session has expired or is not valid</response>
        /// <response code="403">The Session Credentials is not authorized or required API has been removed</response>
        [RequiresAccessToAnyPartition(Permissions.Edit_Elevators)]
        [HttpPut("/api/Elevators/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateElevator([FromRoute]int id, [FromBody] GenericUpdateRequest request)
        {
            using var ctx = await GetDb();
            var adminSession = await GetAdminSession();

            var panels = ctx.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();
            // The elevator must sit under a non-deleted site and panel and be one the admin may
            // update; an elevator outside these filters yields null below, so the caller gets a
            // not-found error rather than a permission error.
            var elevators = panels.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Permissions.Edit_Elevators);
            // Floors and Associations are loaded because the camera branch below reads both.
            var model = await elevators
                .Where(a => a.Id == id)
                .Include("ParentPanel")
                .Include(e => e.Floors)
                .Include(e => e.Associations)
                .FirstOrDefaultAsync();

            if (model == null)
                return await ReturnValidationError(request, (new ValidationResult(Validation.ElevatorNotFound)));

            var cameraAccess = true;
            try
            {
                // Changing the camera link also needs the Cameras permission on this elevator.
                // Without it, the requested value is overwritten with the current one, so binding
                // keeps the old link instead of failing the request.
                if (request.Properties.Any(a => a.Name == nameof(Elevator.CameraIntegratorId)))
                {
                    var ids = ctx.Elevators.FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Permissions.Manage_Elevator_Cameras);
                    if (!await ids.AnyAsync(e => e.Id == id))
                    {
                        request.Properties.First(a => a.Name == nameof(Elevator.CameraIntegratorId)).Value = model.CameraIntegratorId; // revert changes in case of no access to the device
                        cameraAccess = false;
                    }
                }

                // Bind applies each named property to the tracked model and runs the custom checks
                // on Name and CameraIntegratorId; a failed check throws
                // InvalidPropertyValidationException, which becomes a validation response with
                // nothing saved.
                await ProtectorNet.ModelBinder.ModelBinder.Bind<Elevator, MainDatabaseContext>(model, request.Properties, ctx,
                    ModelBinderCustomCheck<Elevator, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueElevatorName),
                    ModelBinderCustomCheck<Elevator, MainDatabaseContext>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator)
                );
            }
            catch (InvalidPropertyValidationException ex)
            {
                return await ReturnValidationError(request, ex.ValidationResult);
            }

            // This branch runs when the property is present and the admin may change the camera
            // link; a value reset above leaves the associations untouched.
            if (cameraAccess && request.Properties.Any(a => a.Name == nameof(Elevator.CameraIntegratorId)))
            {
                var cameraIntegratorUpdate = request.Properties.First(a => a.Name == nameof(Elevator.CameraIntegratorId));
                // Copying to a list keeps the loop from enumerating the navigation collection
                // while its entries are being removed.
                var cameraAssocSave = model.Associations.ToList();
                foreach (var association in cameraAssocSave)
                    ctx.CameraAssociations.Remove(association);

                // Each entry is keyed per tenant; for example, elevator 12 with reader 7 and
                // floors 30 and 31 clears four entries.
                _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Elevator::{model.Id}");

                if (model.ReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Reader::{model.ReaderId}");

                foreach (var floor in model.Floors)
                {
                    _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Floor::{floor.Id}");
                }
            }

            _adminActivityFactory.Create(ctx, model, ActivityType.Modified);

            // If validation fails, nothing is saved and LastValidationResults are returned.
            if (Validate(model))
            {
                // The count covers every row written, including removed associations and the
                // activity entry, not only the elevator row.
                int changes1 = await ctx.SaveChangesAsync();

                _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Elevator::{model.Id}");

                return new OkObjectResult(new GenericUpdateResponse { Changes = changes1, Id = id });
            }

            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }
}
