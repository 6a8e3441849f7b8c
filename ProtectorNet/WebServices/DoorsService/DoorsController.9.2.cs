/*
 * Handles a PATCH request that updates one door's configuration from a list of named property
 * values. It first loads the door, checking that the caller holds the permissions the request
 * needs. It then binds the values onto the door with checks for its concrete door type. If the
 * camera integrator changes, it drops the old camera associations and clears the related cache
 * entries. It records an admin activity, runs the final validation, saves, and clears the door's
 * message cache entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Db.Privileges;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Validators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebServices.DoorsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Doors Service", "Manage doors and readers")]
    public partial class DoorsController : SydeRo
    {
        [HttpPatch]
        [Description("Update the configuration for the door identified by the :id parameter")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorConfig([FromRoute] [Description("The Id value for the door being updated")] int id, [Description("The update request detailing the changes to make")] [FromForm] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Names are stored in lower case and matched against lower-cased property names, so
            // the match ignores case; touching any one of these needs the extra permissions below.
            var areaSettings = new List<string>()
            {
                //APB SETTINGS
                "enableapb", "apbreportuserlocation", "apbignoredoorcontact", "apbsoft", "apbexcludesecurity", "apbexcludesupervisor", "enableapbtimeout", "apbtimeout", "overridesiteapbsettings", "insideareaid", "outsideareaid"
            };

            // For example, a request that sets only "Name" needs the two unlock permissions, while
            // one that also sets "ApbSoft" needs EditExtendedDoorConfig as well.
            var doorPermission = request.Properties.Any(a => areaSettings.Contains(a.Name.ToLower())) ? Permissions.PermanentUnlock | Permissions.TemporaryUnlock | Permissions.EditExtendedDoorConfig : Permissions.PermanentUnlock | Permissions.TemporaryUnlock;

            // Only doors on non-deleted sites and panels are considered. Associations are loaded
            // here because they may be removed below. A missing door and a door the caller may not
            // see both give null, so both return the same not-found error.
            var door = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().SelectMany(a => a.Doors).FilterDevicesByPermission(session, doorPermission).FilterSoftDeleted().Where(a => a.Id == id).Include(a => a.ParentPanel).Include(a => a.Associations).FirstOrDefaultAsync();

            if (door == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.DoorNotFound));
            }

            // Area settings need EditDoorAreaSettings in addition to the permissions used for the
            // query.
            if (request.Properties.Any(a => areaSettings.Contains(a.Name.ToLower())))
            {
                if (!await db.Doors.FilterDevicesByPermission(session, Permissions.EditDoorAreaSettings).AnyAsync(e => e.Id == id))
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NoPermissionsTo));
            }

            // Changing the camera integrator needs its own permission, checked against AllDoors.
            if (request.Properties.Where(a => a.Name.ToLower() == "cameraintegratorid").Any())
            {
                if (!await db.AllDoors.FilterDevicesByPermission(session, Permissions.EditDoorCameraIntegrations).AnyAsync(e => e.Id == id))
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NoPermissionsTo));
            }

            try
            {
                // Binding picks the overload for the door's runtime type, and each type gets its
                // own set of custom checks. A door of any other type is not bound at all.
                if (door is Door)
                {
                    await ModelBinder.ModelBinder.Bind(door as Door, request.Properties, db, ModelBinderCustomCheck<Door, MainDatabaseContext>.Create(a => a.DoorTimeZoneId, ValidateDoorTimeZone), ModelBinderCustomCheck<Door, MainDatabaseContext>.Create(a => a.HolidayTimeZoneGroupId, ValidateDoorHolidayGroup), ModelBinderCustomCheck<Door, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueDoorName), ModelBinderCustomCheck<Door, MainDatabaseContext>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator));
                }
                else if (door is MonitoredDoor)
                {
                    await ModelBinder.ModelBinder.Bind(door as MonitoredDoor, request.Properties, db, ModelBinderCustomCheck<MonitoredDoor, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueDoorName), ModelBinderCustomCheck<MonitoredDoor, MainDatabaseContext>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator), ModelBinderCustomCheck<MonitoredDoor, MainDatabaseContext>.Create(a => a.InputId, ValidateSelectedMonitoredDoorInput));
                }
                else if (door is UnmanagedDoor)
                {
                    await ModelBinder.ModelBinder.Bind(door as UnmanagedDoor, request.Properties, db, ModelBinderCustomCheck<UnmanagedDoor, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueDoorName), ModelBinderCustomCheck<UnmanagedDoor, MainDatabaseContext>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator));
                }

            }
            catch (InvalidPropertyValidationException ex)
            {
                // A failed property check stops the request here, before any association is
                // removed or anything is saved.
                return await ReturnValidationError(request, ex.ValidationResult);
            }

            if (request.Properties.Where(a => a.Name.ToLower() == "cameraintegratorid").Any())
            {
                // The loop walks a copy of the list, so removing entries does not change the
                // collection it is iterating.
                foreach (var ass in door.Associations.ToList()) 
                {
                    db.CameraAssociations.Remove(ass);
                }

                // Cache keys are scoped by tenant and cover the door and any inside or outside
                // reader it has.
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Door::" + door.Id);
                if (door.InsideReaderId.HasValue) _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.InsideReaderId);
                if (door.OutsideReaderId.HasValue) _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.OutsideReaderId);
            }

            // The activity is added to the same context, so it is saved together with the door
            // changes.
            if (door is Door) _adminActivityFactory.Create(db, door as Door, ActivityType.Modified);
            else if (door is MonitoredDoor) _adminActivityFactory.Create(db, door as MonitoredDoor, ActivityType.Modified);

            // If validation fails, nothing is saved and the collected validation results are
            // returned.
            if (Validate(door))
            {
                var updates = await db.SaveChangesAsync();

                // The door's message cache is cleared only after a successful save.
                _messageGenerator.ClearCacheEntry(session.TenantId, "Door::" + door.Id);

                // Changes is the number of rows written by SaveChangesAsync, which includes
                // removed associations and the activity.
                return Ok(new GenericUpdateResponse() { Changes = updates, Id = id });
            }
            else
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            
        }
    }
}
