/*
 * Handles an HTTP PUT that edits one elevator floor for the signed-in administrator. It reaches
 * the floor by walking non-deleted sites, elevator panels and elevators that the session may edit,
 * so a floor outside those is treated exactly like a missing one. The requested properties are
 * bound onto the tracked entity with extra checks, and an activity entry is created on the same
 * context. Changes are saved and the floor's cache entry is cleared only after the whole entity
 * passes validation; every failure path returns a validation error built from the request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.RealTime;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.ElevatorsService {

    public partial class ElevatorController : SydeRo {
        [RequiresAccessToAnyPartition(Permissions.Manage_Elevator_Floors)]
        [HttpPut("/api/Elevators/{elevatorId}/Floors/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloor([FromRoute]int elevatorId, 
                                                                           [FromRoute]int id, 
                                                                           [FromBody]GenericUpdateRequest request) {
            using var context = await GetDb();
            var session = await GetAdminSession();
            // The elevator id is matched only after the permission filter, so a wrong id and an
            // elevator the session cannot edit both give null. The includes load the floor's
            // elevator and that elevator's panel together with the floor.
            var floor = await context.Sites
                              .FilterSoftDeleted()
                              .SelectMany(a => a.Panels)
                              .FilterSoftDeleted()
                              .Where(t => t is ElevatorPanel)
                              .Select(a => (ElevatorPanel)a)
                              .SelectMany(a => a.Elevators)
                              .FilterSoftDeleted()
                              .FilterDevicesByPermission<Elevator, ElevatorPanel>(session,
                                                                                  Permissions.Manage_Elevator_Floors,
                                                                                  null)
                              .Where(a => a.Id == elevatorId && a.DeletedOn == null)
                              .SelectMany(a => a.Floors)
                              .Include(e => e.Parent)
                              .ThenInclude(e => e.ParentPanel)
                              .FilterSoftDeleted()
                              .Where(a => a.Id == id)
                              .Include("Parent")
                              .FirstOrDefaultAsync();

            // A missing floor is answered with a validation result, not a plain not-found status.
            if (floor == null) {
                return await ReturnValidationError(request, 
                                                   new ValidationResult(Lang.Validation.FloorNotFound));
            }

            try {
                // The request properties are written onto the tracked floor. The time zone,
                // holiday group, floor number and name each get an extra check through the
                // context.
                await ModelBinder.ModelBinder.Bind(floor,
                                       request.Properties,
                                       context,
                                       ModelBinderCustomCheck<Floor, MainDatabaseContext>
                                          .Create(a => a.FloorTimeZoneId, ValidateFloorTimeZone),
                                       ModelBinderCustomCheck<Floor, MainDatabaseContext>
                                          .Create(a => a.HolidayTimeZoneGroupId, ValidateFloorHolidayGroup),
                                       ModelBinderCustomCheck<Floor, MainDatabaseContext>
                                          .Create(a => a.FloorNumber, ValidateUniqueFloorNumber),
                                       ModelBinderCustomCheck<Floor, MainDatabaseContext>
                                           .Create(a => a.Name, ValidateUniqueFloorName));
            } catch (InvalidPropertyValidationException e) {
                // A failed binding check ends the request here, before any activity is recorded or
                // anything is saved.
                return await ReturnValidationError(request, 
                                                   e.ValidationResult);
            }
            
            // The activity is created on the same context, so it is saved with the floor in one
            // call. If validation fails it is dropped with the context.
            _adminActivityFactory.Create(context,
                                         floor,
                                         ActivityType.Modified);

            // Whole-entity validation runs after binding, so it sees the combined new values. If
            // it fails, LastValidationResults is returned.
            if (Validate(floor)) {
                var changes = await context.SaveChangesAsync();
                // The cache entry is cleared only after a successful save. Its key is scoped by
                // tenant and built as "Floor::" plus the floor id.
                _panelDataManager.ClearCacheEntry(session.TenantId,
                                                  $"Floor::{floor.Id}");

                return new OkObjectResult(new GenericUpdateResponse { 
                                                    Changes = changes, 
                                                    Id = id });
            }

            return await ReturnValidationError(request, 
                                               LastValidationResults.ToArray());
        }
    }
}
