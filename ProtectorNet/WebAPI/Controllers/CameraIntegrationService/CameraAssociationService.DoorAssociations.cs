/*
 * Serves the HTTP endpoints that list, link, re-preset and unlink security cameras on a door.
 * Every action opens a database context, loads the admin session, and then finds the door through
 * its panel, skipping soft-deleted panels and doors and applying the session's device permissions.
 * The listing joins the door's associations with the cameras, their enabled profiles and the
 * status tracker's live state. Adding or removing a link saves first and then clears the cached
 * camera-integration entries for the door and for each reader it has, all keyed by the session's
 * tenant.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Database;
using ProtectorNet.WebServices;
using ProtectorNet.CacheTools;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.FeatureManagement;
using LinqKit;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.WebServices.CameraIntegrationService;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    /// <summary>
    /// Endpoints for the links between doors and cameras, built on SydeRo, which supplies
    /// GetDb, GetAdminSession and ReturnValidationError.
    /// </summary>
    public partial class CameraAssociationService: SydeRo
    {
        /// <summary>
        /// Returns one record per camera linked to the door. Each record carries the link's preset,
        /// the camera's PTZ presets, its usable profiles and the current status values.
        /// </summary>
        [HttpGet("/api/Doors/{Id}/CamerasAssigned")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericListResponse<CameraAssociationViewModel>>> QueryAssignedCamerasForDoor(
            [FromRoute] int id)
        {
            // The context is disposed when the action ends. The session gives both the permission
            // filter and the tenant id used for status lookups.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // A door that does not exist, is soft-deleted, sits on a soft-deleted panel or fails
            // the ManageDevices/ViewDevices filter comes back as null here.
            var door = await db.Panels
                                    .FilterSoftDeleted()
                                    .SelectMany(a => a.Doors)
                                    .Include(e => e.Associations)
                                    .FilterSoftDeleted()
                                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Manage_Door_Cameras, Permissions.View_Cameras)
                                    .Where(a => a.Id == id)
                                    .FirstOrDefaultAsync();

            // All those cases give the same DoorNotFound validation error on "Id", so a caller
            // cannot tell a hidden door from a missing one.
            if (door == null)
                return await ReturnValidationError(id, new ValidationResult(Validation.DoorNotFound, new[] { "Id" })); // NOT FOUND

            var cameraIds = door.Associations.Select(e => e.CameraId)
                                             .ToList();

            // Soft-deleted cameras are dropped here, so a link to a deleted camera yields no
            // record in the result.
            var cameras = await db.AllCameras
                                .Include(e=>e.PTZPresets)
                                .FilterSoftDeleted()
                                .Where(e => cameraIds.Contains(e.Id))
                                .ToListAsync();

            // All profiles for all linked cameras are read in one query and split per camera in
            // memory further down. Only enabled profiles with a VideoEncoderConfigurationId above
            // 0 are kept. FrameRate and the resolution fields fall back to 0 when no encoder
            // configuration is loaded.
            var profiles = await db.CameraProfiles
                           .Include(e => e.VideoEncoderConfiguration)
                           .FilterSoftDeleted()
                           .Where(e => cameraIds.Contains(e.CameraId) && e.Enable && e.VideoEncoderConfigurationId > 0)
                           .Select(e => new CameraProfileViewModel()
                           {
                               Id = e.Id,
                               Name = e.Name,
                               FrameRate = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.FrameRateLimit : 0,
                               ResolutionHeight = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionHeight : 0,
                               ResolutionWidth = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionWidth : 0,
                               CameraId = e.CameraId,
                               MotionEngine = e.MotionEngine

                           })
                           .ToListAsync();

            var results = new List<CameraAssociationViewModel>();
            foreach (var camera in cameras)
            {
                // The cameras were selected by the ids of these associations, so a match exists
                // for every camera in the loop. If a door has two links to the same camera, the
                // first one supplies the preset.
                var assoc = door.Associations.FirstOrDefault(e=>e.CameraId == camera.Id);
                // Cameras that are not LocalCamera get profile ids of 0, and SupportPTZ defaults
                // to true for them.
                var record = new CameraAssociationViewModel()
                {
                    Id = camera.Id,
                    Name = camera.Name,
                    Manufacturer = camera.Manufacturer,
                    Model = camera.Model,
                    Abilities = camera.Abilities,
                    PartitionId = camera.PartitionId,
                    CameraIntegratorId = camera.CameraIntegratorId,
                    PTZPresets = camera.PTZPresets.ToList(),
                    PrimaryProfileId = camera is LocalCamera primaryCamera ? primaryCamera.PrimaryProfileId : 0,
                    SecondaryProfileId = camera is LocalCamera secondaryCamera ? secondaryCamera.SecondaryProfileId : 0,
                    IsAssigned = true,
                    Preset = assoc.CameraPreset,
                    SupportPTZ = (camera as LocalCamera)?.SupportPTZ ?? true
                };

                // When the tracker has no entry for this camera, status is null. In that case both
                // the record's State and every profile's State stay null.
                var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.CameraIntegrator, camera.CameraIntegratorId,
                                                     StatusEntityCategory.Camera, camera.Id);

                // Each status state is flattened to its key and the Value of its entry.
                record.State = status?.States.ToDictionary(e => e.Key, e => e.Value.Value);

                // For example, if profiles 7 and 9 belong to camera 3, only those two are attached
                // to camera 3's record.
                record.Profiles = profiles.Where(e => e.CameraId == camera.Id)
                                          .ToList();
                foreach (var profile in record.Profiles)
                {
                    var profileStatus = status?.GetOrAddChild(_statusTracker, StatusEntityCategory.CameraProfile, profile.Id, null);
                    profile.State = profileStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);
                }

                // Only third-party cameras carry the source id, address and server name. For other
                // cameras these fields keep their defaults.
                if (camera is ThirdPartyCamera thirdPartyCamera)
                {
                    record.SourceId = thirdPartyCamera.SourceId;
                    record.SourceAddr = thirdPartyCamera.SourceAddr;
                    record.ServerName = thirdPartyCamera.ServerName;
                }


                results.Add(record);
            }

            return Ok(new GenericListResponse<CameraAssociationViewModel>(results));

        }

        /// <summary>
        /// Sets the preset string on an existing door–camera link. The value is stored exactly as
        /// received, without the "0" to "1" mapping that AddDoorAssociation applies, and no cache
        /// entries are cleared.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Cameras )]
        [HttpPost("/api/Doors/{DoorId}/Cameras/{Id}/Preset/{CameraPreset}")]
        public async Task<ActionResult<UpdateDoorAssociationPresetResponse>> UpdateDoorAssociationPreset(
            [FromRoute] int id,
            [FromRoute] int doorId,
            [FromRoute] string? cameraPreset)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The door must pass the ManageAccessRules device filter. Associations are loaded so
            // the link can be changed in place.
            var door = await db.Panels
                               .FilterSoftDeleted()
                               .SelectMany(a => a.Doors)
                               .FilterSoftDeleted()
                               .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Manage_Door_Cameras)
                               .Where(a => a.Id == doorId)
                               .Include("Associations")
                               .FirstOrDefaultAsync();

            if (door == null)
                return new NotFoundObjectResult(id);

            // The link is matched by camera id within this door only. A camera linked to other
            // doors is not touched.
            var association = door.Associations.Where(a => a.CameraId == id)
                                               .FirstOrDefault();

            if (association == null)
            {
                return new NotFoundObjectResult(doorId);
            }

            // The association is tracked by the context, so this assignment is what
            // SaveChangesAsync writes.
            association.CameraPreset = cameraPreset;

            await db.SaveChangesAsync();

            return new OkObjectResult(new UpdateDoorAssociationPresetResponse()
            {
                CameraPreset = cameraPreset,
                DoorId = doorId,
                Id = id
            });

        }

        /// <summary>
        /// Links a camera to a door. If the link already exists, it only updates IsPrimary: the
        /// preset is left as it was.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Cameras)]
        [HttpPost("/api/Doors/{DoorId}/Cameras/{Id}")]
        public async Task<ActionResult<AddDoorAssociationResponse>> AddDoorAssociation(
            [FromRoute] int doorId,
            [FromRoute] int id,
            [FromBody] AddDoorAssociation? request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var door = await db.Panels
                               .FilterSoftDeleted()
                               .SelectMany(a => a.Doors)
                               .FilterSoftDeleted()
                               .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Manage_Door_Cameras)
                               .Where(a => a.Id == doorId)
                               .Include("Associations")
                               .FirstOrDefaultAsync();

            if (door == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new[] { "DoorId" })); // NOT FOUND


            var association = door.Associations.Where(a => a.CameraId == id)
                                               .FirstOrDefault();
            if (association != null)
            {
                // A missing body resets IsPrimary to false on the existing link.
                association.IsPrimary = request?.IsPrimary ?? false;
                await db.SaveChangesAsync();
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Door::{door.Id}");
                if(door.InsideReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{door.InsideReaderId}");
                if(door.OutsideReaderId.HasValue)
                    _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{door.OutsideReaderId}");

                return new OkObjectResult(new AddDoorAssociationResponse()
                {
                    DoorId = doorId,
                    Id = id
                });
            }

            // The camera is reached through its integrator, filtered by ViewCameraIntegrators and
            // ManageAccessRules. A camera under a soft-deleted or filtered-out integrator is
            // therefore reported as CameraNotFound.
            var camera = await db.CameraIntegrators
                                 .FilterSoftDeleted()
                                 .FilterActorByPermission(session, Permissions.View_Camera_Systems, Permissions.View_Cameras)
                                 .SelectMany(e => e.Cameras)
                                 .Include(e=>e.CameraIntegrator)
                                 .FilterSoftDeleted()
                                 .Where(a => a.Id == id)
                                 .FirstOrDefaultAsync();

            if (camera == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new[] { "Id" })); // NOT FOUND

            // The link is set through navigation properties, so the foreign keys come from the
            // loaded door and camera.
            association = new CameraAssociation()
            {
                Door = door,
                Camera = camera,
                IsPrimary = request?.IsPrimary ?? false,
                CameraPreset = request?.CameraPreset != "0" ? request?.CameraPreset : "1"
            };

            db.CameraAssociations.Add(association);
            await db.SaveChangesAsync();

            // Clearing happens only after the save succeeds, so the next lookup reads the new
            // link. The door key and each reader key follow the "Comm::CameraIntegration::"
            // format, and readers that are not set are skipped.
            _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Door::{door.Id}");

            if(door.InsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{door.InsideReaderId}");

            if(door.OutsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{door.OutsideReaderId}");

            return new OkObjectResult(new AddDoorAssociationResponse()
            {
                DoorId = doorId,
                Id = id
            });

        }

        /// <summary>
        /// Removes every link between the door and the camera. It succeeds even when no link
        /// exists, still saving and clearing the caches.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Cameras)]
        [HttpDelete("/api/Doors/{DoorId}/Cameras/{Id}")]
        public async Task<ActionResult<RemoveDoorAssociationResponse>> DeleteDoorAssociation(
            [FromRoute] int doorId,
            [FromRoute] int id)
        {

            using var db = await GetDb();
            var session = await GetAdminSession();

            var door = await db.Panels
                               .FilterSoftDeleted()
                               .SelectMany(a => a.Doors)
                               .FilterSoftDeleted()
                               .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Manage_Door_Cameras)
                               .Where(a => a.Id == doorId)
                               .Include("Associations")
                               .FirstOrDefaultAsync();

            if (door == null)
                return await ReturnValidationError(doorId, new ValidationResult(Validation.DoorNotFound, new[] { "DoorId" })); // NOT FOUND


            // The list is built before removal so the loop does not change the collection it
            // iterates. Duplicate links for the same camera are all removed.
            var associations = door.Associations.Where(a => a.CameraId == id)
                                               .ToList();

            foreach (var association in associations)
            {
                db.CameraAssociations.Remove(association);
            }

            await db.SaveChangesAsync();

            // These are the same cache keys that AddDoorAssociation clears, so readers behind this
            // door stop seeing the removed camera.
            _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Door::{door.Id}");

            if (door.InsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{door.InsideReaderId}");

            if (door.OutsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::CameraIntegration::Reader::{door.OutsideReaderId}");

            return new OkObjectResult(new RemoveDoorAssociationResponse()
            {
                DoorId = doorId,
                Id = id
            });

        }

    }
}
