/*
 * Handles an HTTP PUT that edits one floor of an elevator, gated by the elevator feature flag and
 * cookie or API-key authentication. The floor is reached by walking from non-deleted sites through
 * elevator panels and elevators the admin may read and write. Request properties are bound onto
 * the floor with custom checks on four fields, then validated, saved and the floor's cached entry
 * cleared.
 */
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.ACE;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.ElevatorsService
{
    [ServiceDescription("Elevators Service", "Manage elevators")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public partial class ElevatorController : SydeRo
    {
        [Route(CloudURIs.Elevator_URIs.Update)]
        [DisableRequestSizeLimit]
        [HttpPut]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateElevator(int elevatorId, int id, GenericUpdateRequest request)
        {
            var db = await GetDb();
            var acs = await GetAdminSession();
            // The result is a Floor, despite the variable name; it is found only when the site,
            // panel, elevator and floor are all not soft-deleted and the elevator passes the
            // Read|Write permission filter, so a floor under an unpermitted elevator comes back
            // null.
            var elevator = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().OfType<ElevatorPanel>()
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission(acs, Permissions.Read | Permissions.Write)
                .Where(a => a.Id == elevatorId && a.DeletedOn == null)
                .SelectMany(a => a.Floors)
                .Include(e => e.Parent).ThenInclude(e => e.ParentPanel)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .Include("Parent")
                .FirstOrDefaultAsync();

            // A missing floor and a floor the admin lacks permission for both produce the same
            // FloorNotFound error.
            if (elevator is null)
                return (ActionResult<GenericUpdateResponse>) await ReturnValidationError(request, new ValidationResult(Validation.FloorNotFound));
            try
            {
                // The custom checks apply only to FloorTimeZoneId, HolidayTimeZoneGroupId,
                // FloorNumber and Name; other properties are bound without them.
                await ProtectorNet.ModelBinder.ModelBinder.Bind(elevator, request.Properties, db,
                    ModelBinderCustomCheck<Floor, MainDatabaseContext>.Create(a => a.FloorTimeZoneId,
                        ValidateFloorTimeZone),
                    ModelBinderCustomCheck<Floor, MainDatabaseContext>.Create(a => a.HolidayTimeZoneGroupId,
                        ValidateFloorHolidayGroup),
                    ModelBinderCustomCheck<Floor, MainDatabaseContext>.Create(a => a.FloorNumber,
                        ValidateUniqueFloorNumber),
                    ModelBinderCustomCheck<Floor, MainDatabaseContext>.Create(a => a.Name,
                        ValidateUniqueFloorName)
                );
            }
            catch (InvalidPropertyValidationException err)
            {
                return (ActionResult<GenericUpdateResponse>) await ReturnValidationError(request, err.ValidationResult);
            }

            // The activity is created on the same context before SaveChangesAsync, and runs even
            // if validation later fails.
            _adminActivityFactory.Create(db, elevator, ActivityType.EditElevator);
            if (Validate(elevator))
            {
                var changes = await db.SaveChangesAsync();
                // The cache key is built from the floor's Id, so floor 7 clears "Floor::7".
                _messageGenerator.ClearCacheEntry(acs.TenantId, $"{nameof(Floor)}::{elevator.Id}");
                return new OkObjectResult(new GenericUpdateResponse {Changes = changes, Id = id});
            }

            // Reached when Validate fails; nothing is saved and the collected results are
            // returned.
            return (ActionResult<GenericUpdateResponse>) await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }
}
