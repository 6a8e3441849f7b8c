/*
 * Handles a PUT that edits one door. It loads the door through soft-delete and permission filters,
 * then binds the requested property changes using validation checks chosen by the door's runtime
 * type. Two changes have side effects: a new camera integrator removes the door's camera
 * associations and clears its camera cache entries, and a rename of a lockset door is copied to
 * its inside reader and integration device. An admin activity is then recorded and the whole
 * entity validated, and only after that are changes saved and the door's message cache cleared.
 * Any validation failure returns early without saving.
 */
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        [HttpPut("/api/Doors/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoor([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {

            await using var siteContext = await GetDb();

            var session = await GetAdminSession();

            // Names here are compared lower-cased. If any requested property is one of these
            // anti-passback or area settings, EditSecureAreas is added to the permission flags the
            // door query requires.
            var areaSettings = new List<string>() { "enableapb", "apbreportuserlocation", "apbignoredoorcontact", "apbsoft", "apbexcludesecurity",
                "apbexcludesupervisor", "enableapbtimeout", "apbtimeout", "overridesiteapbsettings", "insideareaid", "outsideareaid"};

            var permission = request.Properties.Any(a => areaSettings.Contains(a.Name.ToLower())) ? Permissions.Manage_Door_AntiPassback : Permissions.Edit_Doors;

            // Walks sites, then panels, then doors, dropping soft-deleted rows at each level. A
            // door the admin cannot edit, or one under a deleted site or panel, comes back null
            // and yields DoorNotFound. Associations are loaded here because a camera integrator
            // change removes them below.
            var result = await siteContext.Sites.FilterSoftDeleted()
                        .SelectMany(a => a.Panels).FilterSoftDeleted()
                        .SelectMany(a => a.Doors)
                        .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, permission)
                        .FilterSoftDeleted()
                        .Include(a => a.ParentPanel)
                        .Include(a => a.Associations)
                        .FirstOrDefaultAsync(a => a.Id == id);

            if (result == null)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.DoorNotFound));
            // Renaming requires its own permission set, without EditEntrances, checked against the
            // Doors set.
            if (request.Properties.Any(a => a.Name.ToLower() == "name"))
            {
                var check = await siteContext.Doors.FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Edit_Doors).AnyAsync(e => e.Id == id);
                if (!check)
                    return await ReturnValidationError(request, new ValidationResult(Validation.NoPermissionsTo));
            }

            // Changing the camera integrator is checked against AllDoors using the four-flag
            // permission set.
            if (request.Properties.Any(a => a.Name.ToLower() == "cameraintegratorid"))
            {
                var check = await siteContext.AllDoors.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors).AnyAsync(e => e.Id == id);
                if (!check)
                    return await ReturnValidationError(request, new ValidationResult(Validation.NoPermissionsTo));
            }

            try
            {
                // LocksetIntegrationDoor is tested inside the Door branch and before the plain
                // Door binding, so lockset doors get the extra MasterCredentialId check.
                if (result is Door)
                {
                    if (result as LocksetIntegrationDoor != null)
                    {
                        await BindDoorProperties<LocksetIntegrationDoor>(result as LocksetIntegrationDoor, request.Properties, siteContext, ModelBinderCustomCheck<LocksetIntegrationDoor, MainDatabaseContext>.Create(a => a.MasterCredentialId, ValidateMasterCredential));
                    }
                    else
                    {
                        await BindDoorProperties<Door>(result as Door, request.Properties, siteContext);
                    }
                }

                else if (result is MonitoredDoor)
                    await ModelBinder.ModelBinder.Bind<MonitoredDoor, MainDatabaseContext>(result as MonitoredDoor, request.Properties, siteContext,
                        ModelBinderCustomCheck<MonitoredDoor, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueDoorName),
                        ModelBinderCustomCheck<MonitoredDoor, MainDatabaseContext>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator),
                        ModelBinderCustomCheck<MonitoredDoor, MainDatabaseContext>.Create(a => a.InputId, ValidateSelectedMonitoredDoorInput));
                else if (result is UnmanagedDoor)
                    await ModelBinder.ModelBinder.Bind<UnmanagedDoor, MainDatabaseContext>(result as UnmanagedDoor, request.Properties, siteContext,
                       ModelBinderCustomCheck<UnmanagedDoor, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueDoorName),
                       ModelBinderCustomCheck<UnmanagedDoor, MainDatabaseContext>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator));
            }
            catch (InvalidPropertyValidationException ex)
            {
                // The binders report a bad value by throwing InvalidPropertyValidationException.
                // Returning here leaves associations, caches and names untouched.
                return await ReturnValidationError(request, ex.ValidationResult);
            }


            if (request.Properties.Any(a => a.Name.ToLower() == "cameraintegratorid"))
            {
                // The associations are copied to a list first, so removing them does not change
                // the collection while it is being enumerated.
                var associations = result.Associations.ToList();
                foreach (var association in associations)
                {
                    siteContext.CameraAssociations.Remove(association);
                }

                // The door's camera cache entry and one entry per assigned reader are cleared, so
                // lookups do not keep using the old integrator.
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Door::{result.Id}");
                if (result.InsideReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{result.InsideReaderId}");
                if (result.OutsideReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{result.OutsideReaderId}");
            }

            if (request.Properties.Any(a => a.Name.ToLower() == "name"))
            {
                // Only lockset doors have their inside reader and the integration device matched
                // by ExternalDeviceId renamed along with the door.
                if (result is LocksetIntegrationDoor door)
                {
                    var device = await siteContext.LocksetIntegrationDevices.FirstOrDefaultAsync(d => d.ExternalEntityId == door.ExternalDeviceId);

                    var reader = await siteContext.Readers.FirstOrDefaultAsync(r => r.InsideDoor.Id == result.Id);

                    result.InsideReader.Name = result.Name;
                    device.DisplayName = result.Name;
                }

            }
            // Only Door and MonitoredDoor record an EditDevice activity. An UnmanagedDoor update
            // records none.
            if (result is Door) _adminActivityFactory.Create(siteContext, result as Door, ActivityType.Modified);
            else if (result is MonitoredDoor) _adminActivityFactory.Create(siteContext, result as MonitoredDoor, ActivityType.Modified);

            // Validate checks the whole entity after binding. If it fails, LastValidationResults
            // is returned and none of the pending changes, including the activity, are saved.
            if (Validate(result))
            {
                var changes = await siteContext.SaveChangesAsync();
                // The door's message cache is cleared only after a successful save.
                _messageGenerator.ClearCacheEntry(session.TenantId, $"Door::{result.Id}");


                // Changes is the number of state entries SaveChangesAsync wrote.
                return new OkObjectResult(new GenericUpdateResponse() { Changes = changes, Id = id });
            }
            else return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }
}
