/*
 * Exposes two endpoints for one stored camera integrator: one lists the groups the remote camera
 * system reports, and one synchronizes its cameras and saves them. Both load the integrator with a
 * permission filter tied to the admin session, then choose a synchronizer class from the
 * integrator's IntegratorType. The synchronizer is built per request through ActivatorUtilities
 * from _serviceProvider and called with the session's tenant id, the loaded integrator and the
 * fixed arguments 3 and 1000. The sync path then sets camera states from Entity Framework change
 * tracking, records an admin activity and saves everything in a single SaveChangesAsync call.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.CameraIntegrationService;

public partial class CameraIntegrationController : SydeRo
{
    /// <summary>
    /// Returns the integrator's groups as key/value string pairs, along with a flag telling the
    /// caller whether group listing is supported at all.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.View_Camera_Systems)]
    [HttpGet("/api/CameraIntegrators/{Id}/Groups")]
    [LiceningBlockedGetRequestFilter]
    public async Task<ActionResult<GetGroupsResponse>> GetCameraIntegratorGroups([FromRoute] int id)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // The permission filter runs inside the query, so an id the session may not view gives the
        // same 404 as an id that does not exist.
        var cameraIntegrator = await db.CameraIntegrators.Where(a => a.Id == id).FilterActorByPermission(session,
            Permissions.View_Camera_Systems).FirstOrDefaultAsync();

        if (cameraIntegrator == null)
            return new NotFoundObjectResult(id);

        ICameraSyncronizer? syncronizer;
        // Any IntegratorType without a case in this switch leaves the synchronizer null, which
        // falls into the empty-list response below.
        switch (cameraIntegrator.IntegratorType)
        {
            case CameraIntegratorType.Valnebex:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.ValnebexV1.ValnebexV2CameraSyncronizer>(_serviceProvider);
                break;

            case CameraIntegratorType.Milestone:
                syncronizer = ActivatorUtilities.CreateInstance< ProtectorNet.CameraIntegration.MilestoneV1.MilestoneV1CameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.ExacqVisionV1:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.ExacqV1.ExacqV1CameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.Valerus:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.Valerus.ValerusCameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.Hikvision:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.HikvisionSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.HikvisionDVR:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.HikvisionDVRSyncronizer>(_serviceProvider);
                break;
            default:
                syncronizer = null;
                break;
        }

        // An unsupported type, or a synchronizer whose SupportsGroups is false, is not treated as
        // an error: the response is 200 with an empty list and false.
        if (syncronizer == null || !syncronizer.SupportsGroups)
            return new OkObjectResult(new GetGroupsResponse(new List<KeyValuePair<string, string>>(), false));
        
        // Only this branch returns true, so callers can tell "no groups found" apart from "groups
        // not supported".
        var groupResult = await syncronizer.GetGroups(session.TenantId, cameraIntegrator, 3, 1000);
        
        return new OkObjectResult(new GetGroupsResponse(groupResult, true));
    }

    /// <summary>
    /// Runs a synchronization against the remote system, saves the resulting camera changes and
    /// returns the cameras sorted by name.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Edit_Camera_Systems)]
    [HttpPost("/api/CameraIntegrators/{Id}/Sync")]
    public async Task<ActionResult<SyncronizeCamerasResponse>> SyncronizeCameras([FromRoute] int id, [FromBody] SyncronizeCameras request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // Include loads the existing cameras so they are tracked by this context, and the filter
        // checks Edit rather than View permission.
        var cameraIntegrator = await db.CameraIntegrators.Include(a => a.Cameras).Where(a => a.Id == id)
            .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
            .FirstOrDefaultAsync();

        // Unlike the group endpoint, a missing or unpermitted integrator here returns a validation
        // error on "Id" instead of a 404.
        if (cameraIntegrator == null)
            return await ReturnValidationError(request, new ValidationResult[]
            {
                new ValidationResult(Validation.CameraIntegratorNotFound, new []{"Id"})
            });

        // Every integrator type except Valnebex needs a stored password before a sync is attempted;
        // an empty string counts as missing.
        if (cameraIntegrator.IntegratorType != CameraIntegratorType.Valnebex && string.IsNullOrEmpty(cameraIntegrator.Password))
            return await ReturnValidationError(request, new ValidationResult[]
            {
                new ValidationResult(Validation.CameraIntegratorRequirePassword)
            });

        ICameraSyncronizer? syncronizer;
        // In this switch, Verkada maps to the DWSpectrumV1 synchronizer, and an unknown type
        // returns a validation error instead of an empty result.
        switch (cameraIntegrator.IntegratorType)
        {
            case CameraIntegratorType.Valnebex:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.ValnebexV1.ValnebexV2CameraSyncronizer>(_serviceProvider);
                break;

            case CameraIntegratorType.Milestone:
                syncronizer = ActivatorUtilities.CreateInstance< ProtectorNet.CameraIntegration.MilestoneV1.MilestoneV1CameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.ExacqVisionV1:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.ExacqV1.ExacqV1CameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.Verkada:
                    syncronizer = ActivatorUtilities.CreateInstance<
                        ProtectorNet.CameraIntegration.DWSpectrumV1.DWSpectrumV1CameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.Valerus:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.Valerus.ValerusCameraSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.Hikvision:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.HikvisionSyncronizer>(_serviceProvider);
                break;
            case CameraIntegratorType.HikvisionDVR:
                syncronizer = ActivatorUtilities.CreateInstance<ProtectorNet.CameraIntegration.HikvisionDVRSyncronizer>(_serviceProvider);
                break;
            default:
                return await ReturnValidationError(request, new ValidationResult[]
                {
                    new ValidationResult(Validation.CameraIntegratorNotSupported, new[] { "Id" })
                });
        }

        // If the request body is null, null is passed as the groups argument.
        var syncResult = await syncronizer.SyncronizeCameras(session.TenantId,
            cameraIntegrator, 3, 1000, request?.Groups);

        // A null result surfaces as an unhandled exception rather than a validation response, and
        // nothing has been saved at this point.
        if (syncResult == null)
            throw new Exception("Sync Failed. No Result was returned");
        
        var cameraResults = new List<Camera>();
        // Check state of cameras
        foreach (var cam in syncResult.Integrator.AssociatedCameras.OfType<Camera>())
        {
            // A camera the context tracks as Added is new from this sync and becomes Valid; a
            // tracked camera with SyncFailed set becomes Invalid; any other camera keeps its
            // state. For example, one new camera plus one failed existing camera gives one Valid
            // and one Invalid.
            if (db.Entry(cam).State == EntityState.Added)
                cam.CameraState = CameraStates.Valid;
            else if (cam.SyncFailed)
                cam.CameraState = CameraStates.Invalid;
            
            cameraResults.Add(cam);

        }
        
        // The activity record is added to the same context before the save, so it commits together
        // with the camera changes.
        _adminActivityFactory.Create<CameraIntegrator>(db, cameraIntegrator, ActivityType.Modified);
        await db.SaveChangesAsync();

        // Sorting by Name only orders the response and does not affect what is saved.
        var camsUpdated = cameraResults.OrderBy(a => a.Name).ToList();
        return new OkObjectResult(new SyncronizeCamerasResponse(camsUpdated));
    }
}
