/*
 * Returns the cameras linked to one elevator, but only if the caller's admin session has the
 * required permission on that elevator. It loads the elevator with its associations, then
 * batch-loads the associated cameras and their enabled profiles in two queries. Each camera is
 * then mapped to a view model, with live state merged in from the status tracker. Third-party
 * cameras also get source fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.CameraIntegrationService;
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public partial class CameraAssociationService : SydeRo
    {
        [HttpGet("/api/Elevators/{Id}/CamerasAssigned")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericListResponse<CameraAssociationViewModel>>> QueryCamerasForElevator([FromRoute] int id, [FromQuery] ElevatorCameraList request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Only elevators on elevator panels that are not soft-deleted, and that pass the
            // permission filter, can match, so a forbidden elevator looks the same as a missing
            // one.
            var elevator = await db.Panels.FilterSoftDeleted().Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators).Include(e => e.Associations).FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Manage_Elevator_Cameras, Permissions.View_Cameras).Where(a => a.Id == id).FirstOrDefaultAsync();
            // The error is keyed to request.Id, not to the route id.
            if (elevator is null) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Lang.Validation.ElevatorNotFound, new[] { nameof(request.Id) }));
            var cameraIds = elevator.Associations.Select(e => e.CameraId).ToList();
            // Soft-deleted cameras are dropped here, so their associations produce no entry and
            // the response can be shorter than the association list.
            var cameras = await db.AllCameras.FilterSoftDeleted().Include(e => e.PTZPresets).Where(e => cameraIds.Contains(e.Id)).ToListAsync();
            // Profiles need Enable and a VideoEncoderConfigurationId above zero. They are fetched
            // once for all cameras and split per camera at 73, which avoids one query per camera.
            // A missing encoder configuration yields zeros.
            var profiles = await db.CameraProfiles.FilterSoftDeleted().Include(p => p.VideoEncoderConfiguration).Where(p => cameraIds.Contains(p.CameraId) && p.Enable && p.VideoEncoderConfigurationId > 0).Select(e => new CameraProfileViewModel
            {
                Id = e.Id,
                Name = e.Name,
                FrameRate = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.FrameRateLimit : 0,
                ResolutionHeight = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionHeight : 0,
                ResolutionWidth = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionWidth : 0,
                CameraId = e.CameraId,
                MotionEngine = e.MotionEngine
            }).ToListAsync();

            var response = new List<CameraAssociationViewModel>();
            foreach (var c in cameras)
            {
                // Every camera id came from these associations, so a match always exists. If one
                // camera is associated twice, the first association's preset wins.
                var a = elevator.Associations.FirstOrDefault(e => e.CameraId == c.Id);
                // Cameras that are not LocalCamera get profile ids of 0 and SupportPTZ true.
                var localCamera = c as LocalCamera;
                var view = new CameraAssociationViewModel
                {
                    Id = c.Id,
                    Name = c.Name,
                    Manufacturer = c.Manufacturer,
                    Model = c.Model,
                    Abilities = c.Abilities,
                    PartitionId = c.PartitionId,
                    CameraIntegratorId = c.CameraIntegratorId,
                    Preset = a.CameraPreset,
                    PTZPresets = c.PTZPresets.ToList(),
                    PrimaryProfileId = localCamera != null ? localCamera.PrimaryProfileId : 0,
                    SecondaryProfileId = localCamera != null ? localCamera.SecondaryProfileId : 0,
                    IsAssigned = true,
                    SupportPTZ = localCamera != null ? localCamera.SupportPTZ : true,
                };


                // Status is looked up by tenant, integrator and camera id. When no entry is found,
                // State stays null.
                var cameraStatus = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.CameraIntegrator, c.CameraIntegratorId, StatusEntityCategory.Camera, c.Id);
                view.State = cameraStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);
                view.Profiles = profiles.Where(p => p.CameraId == c.Id).ToList();
                foreach (var profile in view.Profiles)
                {
                    // Profile states hang under the camera's status node. With no camera node,
                    // every profile State is null.
                    var profileStatus = cameraStatus?.GetOrAddChild(_statusTracker, StatusEntityCategory.CameraProfile, profile.Id, null);
                    profile.State = profileStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);
                }
                if (c is ThirdPartyCamera tpc)
                {
                    view.SourceId = tpc.SourceId;
                    view.SourceAddr = tpc.SourceAddr;
                    view.ServerName = tpc.ServerName;
                }
                response.Add(view);
            }


            // No surviving cameras gives an empty list, not an error.
            return Ok(new GenericListResponse<CameraAssociationViewModel>(response));
        }
    }
}
