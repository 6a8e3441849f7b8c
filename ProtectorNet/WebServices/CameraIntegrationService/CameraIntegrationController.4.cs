/*
 * Four admin endpoints manage camera integration: linking a camera to a door, enabling or
 * disabling a camera, updating a camera integrator's properties, and purging cameras whose sync
 * failed. Each one gets the database and admin session first, loads its target through permission
 * filters, and returns a validation error when nothing matches. Door association changes are saved
 * first and then clear the cached camera-integration entries in _panelDataManager for the door and
 * for each of its inside and outside readers. The other three endpoints add an admin activity
 * record to the same context before saving, so it is written in the same SaveChangesAsync call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Database.SQL;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    public partial class CameraIntegrationController : SydeRo
    {
        [HttpPost("/api/Doors/{DoorId}/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Context_Door_Update)]
        public async Task<ActionResult<AddDoorAssociationResponse>> AddDoorAssociation([FromRoute] int doorId, [FromRoute] int id,
                [FromBody]AddDoorAssociation request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The door is found through its panel, skipping soft-deleted panels and doors and any
            // door the session may not update. Associations are included so the existing-pair
            // check and the limit check below can read them from the loaded door.
            var door = await db.Panels
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Doors)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission(session, Permissions.Context_Door_Update)
                    .Where(a => a.Id == doorId)
                    .Include("Associations")
                    .FirstOrDefaultAsync();
            if (door == null)
            {
                // The error names the request's DoorId member, although the id being checked comes
                // from the route.
                return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
            }
            // Re-posting an existing door-camera pair only updates IsPrimary and skips the camera
            // lookup and the association limit.
            var association = door.Associations.Where(a=>a.CameraId == id).FirstOrDefault();
            if (association != null)
            {
                // A missing request body sets IsPrimary to false.
                association.IsPrimary = request?.IsPrimary ?? false;
                await db.SaveChangesAsync();
                // Cache keys are the prefix plus the id, for example door 7 gives
                // "Comm::CameraIntegration::Door::7". Reader entries are cleared only when that
                // reader id is set.
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Door::" + door.Id);
                if (door.InsideReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.InsideReaderId);
                if (door.OutsideReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.OutsideReaderId);
                return new OkObjectResult(new AddDoorAssociationResponse() { DoorId = doorId, Id = id });
            }

            // The camera must belong to an integrator the session can reach with the listed
            // permissions. CameraIntegrator is included because its IntegratorType is read next.
            var camera = await db.CameraIntegrators
                .FilterActorByPermission(session, Permissions.View_Cameras, Permissions.Context_Door_Update)
                .SelectMany(e => e.Cameras)
                .Include(e => e.CameraIntegrator)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (camera == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new[] { nameof(request.Id) }));
            }

            // The per-type limits come from the CameraIntegratorConfigurationAttribute on the
            // CameraIntegratorType enum field whose name matches the camera's integrator type.
            var integratorConfig = typeof(CameraIntegratorType).GetMember(camera.CameraIntegrator.IntegratorType.ToString()).First()
                .GetCustomAttributes(typeof(CameraIntegratorConfigurationAttribute), true).Select(a => (CameraIntegratorConfigurationAttribute)a).FirstOrDefault();

            // The count covers every association already on the door, checked against the new
            // camera's integrator limit. With a limit of 4, a door with 3 associations accepts one
            // more and a door with 4 is rejected.
            if (door.Associations.Count >= integratorConfig.MaxCameraToDeviceAssociatons)
            {
                return await ReturnValidationError(request,
                                new ValidationResult(String.Format(Validation.CameraMaxAssociations, integratorConfig.MaxCameraToDeviceAssociatons), new[] { nameof(request.Id) }));
            }

            association = new CameraAssociation()
            {
                Door = door,
                Camera = camera,
                IsPrimary = request?.IsPrimary ?? false,
                CameraPreset = request?.CameraPreset != "0" ? request?.CameraPreset : "1"
            };
            db.CameraAssociations.Add(association);
            await db.SaveChangesAsync();

            // These entries are cleared only after the save succeeds. If SaveChangesAsync throws,
            // the cache is left as it was.
            _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Door::" + door.Id);
            if (door.InsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.InsideReaderId);

            if (door.OutsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.OutsideReaderId);

            return new OkObjectResult(new AddDoorAssociationResponse() { DoorId = doorId, Id = id });
        }


        [HttpPost("/api/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Permissions_Manage)]
        public async Task<ActionResult<SetCameraStateResponse>> SetCameraState([FromRoute] int id, [FromBody] SetCameraState request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Associations are included so they can be removed below.
            var result = await
                db.CameraIntegrators
                    .FilterActorByPermission(session, Permissions.Permissions_Manage)
                    .SelectMany(a => a.Cameras)
                    .Where(a => a.Id == id)
                    .Include(a => a.Associations)
                    .Include(a => a.CameraIntegrator)
                    .FirstOrDefaultAsync();

            if (result == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new[] { nameof(Camera.Id) }));
            }

            if (request.Enabled) //enable
            {
                // The license is looked up through the customer of the session, so enabling fails
                // when that customer row is missing.
                var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
                if (customer == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound));
                }
                ILicenseInfo licStatus = await _licenseDirector.GetLicense(session.TenantId, customer, false);
                // The count covers every enabled camera in the customer's partitions, including
                // this one if it is already enabled. With 10 supported and 10 enabled, enabling a
                // camera that is already on is still rejected.
                var currentCameraCount = await db.Cameras.Where(a => a.CameraIntegrator.Partition.CustomerId == session.CustomerId && a.Enable == true).CountAsync();
                if (currentCameraCount >= licStatus.NumberOfCamerasSupported)
                {
                    return await ReturnValidationError(request,
                        new ValidationResult(string.Format(Validation.LicenseMaxCameras, Vendor.ProductName, licStatus.NumberOfCamerasSupported)));
                }
            }

            // Associations are removed on both enable and disable, so a changed camera always
            // starts with no door links.
            if (result.Associations.Count > 0) // delete asscociations if they exist
            {
                List<CameraAssociation> associations = result.Associations.ToList();
                foreach (CameraAssociation association in associations)
                {
                    db.CameraAssociations.Remove(association);
                }
            }

            // The activity record is added before the save, so the state change and its record are
            // written together.
            result.Enable = request.Enabled;
            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            await db.SaveChangesAsync();
            return new OkObjectResult(new SetCameraStateResponse());
        }

        [HttpPut("/api/CameraIntegrators/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Permissions_Manage)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateCameraIntegrator([FromRoute] int id,
               [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var result = await
                db.CameraIntegrators
                    .FilterActorByPermission(session, Permissions.Permissions_Manage)
                    .Where(a => a.Id == id)
                    .FirstOrDefaultAsync();
            if (result == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound, new[] { nameof(CameraIntegrator.Id) }));
            }
            // add password encoding to base64
            if (request.Properties.Where(a => string.Equals(a.Name, "Password", StringComparison.CurrentCultureIgnoreCase)).Any()) {
                // Only the first property named Password is used. The match ignores case under the
                // current culture.
                var change = request.Properties.Where(a => string.Equals(a.Name, "Password", StringComparison.CurrentCultureIgnoreCase)).First();
                if (change.Value != null)
                {
                    // The value's string form is encoded as UTF-8 and then as Base64, so "abc" is
                    // stored as "YWJj". A null value clears the stored password.
                    string changeString = change.Value.ToString();
                    var pBytes = Encoding.UTF8.GetBytes(changeString);
                    result.Password = Convert.ToBase64String(pBytes);
                }
                else
                {
                    result.Password = null;
                }
            }

            // Password is left out of the generic binder so the raw value cannot overwrite the
            // encoded one.
            await ModelBinder.ModelBinder.Bind(result, request.Properties.Where(a => !string.Equals(a.Name, "Password", StringComparison.CurrentCultureIgnoreCase)).ToArray(), db);


            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            // When validation fails nothing is saved, and the errors come from
            // LastValidationResults.
            if (Validate(result))
            {
                var changeCount = await db.SaveChangesAsync();

                // Changes holds the number of entries SaveChangesAsync wrote, which includes the
                // activity record.
                return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = (int)id });
            }
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        }

        [HttpDelete("/api/CameraIntegrators/{Id}/Purge")]
        [RequiresAccessToAnyPartition(Permissions.Permissions_Manage)]
        public async Task<ActionResult<PurgeCamerasResponse>> PurgeCameras([FromRoute] int id,
               [FromQuery] PurgeCameras request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Cameras are included so the failed ones can be picked from the loaded integrator.
            var cameraIntegrator = await db.CameraIntegrators
                    .FilterActorByPermission(session, Permissions.Permissions_Manage)
                    .Where(a => a.Id == id).Include("Cameras")
                    .FirstOrDefaultAsync();

            if (cameraIntegrator == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound, new[] { nameof(CameraIntegrator.Id) }));
            }

            // Only cameras flagged SyncFailed are purged. Cameras that synced are kept even if
            // they are no longer present in the integrator.
            var toDelete = cameraIntegrator.Cameras.Where(a => a.SyncFailed).ToList();

            foreach (var cam in toDelete)
            {
                // Associations are queried per camera and marked for removal before the camera
                // itself is removed.
                var associations = await db.CameraAssociations.Where(e => e.CameraId == cam.Id).ToListAsync();
                foreach (var assoc in associations) db.Remove(assoc);
                db.Cameras.Remove(cam);
                // Map objects are deleted through the raw connection inside the loop. This is
                // separate from the tracked removals, which are written only by SaveChangesAsync
                // below.
                await _databaseOperations.DeleteMapObjectsByCamera(db.Database.GetDbConnection(), cam.Id);
            }

            _adminActivityFactory.Create(db, cameraIntegrator, ActivityType.Modified);
            await db.SaveChangesAsync();

            // The response lists the purged camera ids. The list is empty when no camera had
            // failed, but the activity record is still saved.
            return new OkObjectResult(new PurgeCamerasResponse(toDelete.Select(a => a.Id).ToList()));

        }

    }
}
