/*
 * Adds and removes links between an elevator and a camera through two HTTP endpoints that follow
 * the same steps. Each opens a database context, reads the admin session and loads the elevator
 * through its elevator panel, along with its associations and floors, after soft-delete and
 * read-write permission filters. It then changes the association rows, saves, and clears cached
 * camera-integration entries for the tenant. Cache clearing comes after SaveChangesAsync, so any
 * entry rebuilt afterwards is read from the saved rows. Both endpoints clear the same keys: the
 * elevator, its reader when one is set, and each of its floors.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ProtectorNet.CacheTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Models.CameraIntegration;
using ProtectorNet.Controllers.Gen1.Services;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.NCE;

namespace ProtectorNet.WebServices.CameraIntegrationService;

public partial class CameraIntegrationController : SydeRo
{
    /// <summary>
    /// Add association between elevator and camera.
    /// </summary>
    /// <param name="elevatorId">ID of the elevator to associate with.</param>
    /// <param name="id">ID of the camera to associate with.</param>
    [HttpPost("elevator/{elevatorId}/camera/{id}", Name = "AddElevatorCameraAssociation")]
    [SwaggerResponse(200, SwaggerResponseType.Schema, typeof(AddElevatorAssociationResponse), Description = "Added")]
    [SwaggerResponse(400, SwaggerResponseType.Schema, typeof(ApiBadRequestResponse), Description = "Bad request, see message for more details.")]
    [SwaggerResponse(404, SwaggerResponseType.Schema, typeof(ApiNotFoundResponse), Description = "Not found, see message for more details.")]
    public async Task<ActionResult<AddElevatorAssociationResponse>> AddElevatorAssociation([FromRoute, Required] int elevatorId, [FromRoute, Required] int id, [FromBody] AddElevatorAssociation? request)
    {
        await using var db = await GetDb();
        var adminSession = await GetAdminSession();

        // Starts from panels, keeps only elevator panels and loads their elevators with
        // associations and floors, then flattens the result to elevators. Soft-deleted rows are
        // dropped at both the panel and the elevator level, and the permission filter checks the
        // elevators for read-write access. An elevator that is absent, deleted or not permitted
        // gives a 404 carrying elevatorId.
        var elevator = await db.Panels.Where(t => t is ElevatorPanel)
            .Include(e => ((ElevatorPanel)e).Elevators).ThenInclude(e => e.Associations).Include(e => ((ElevatorPanel)e).Elevators)
            .ThenInclude(e => e.Floors).Select(a => (ElevatorPanel)a).FilterSoftDeleted().SelectMany(a => a.Elevators).FilterSoftDeleted()
            .FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Permissions.ReadWrite).Where(a => a.Id == elevatorId).FirstOrDefaultAsync();

        if (elevator == null)
            return new NotFoundObjectResult(elevatorId);

        var association = elevator.Associations.Where(a => a.CameraId == id).FirstOrDefault();

        // An existing link for this camera is updated in place. Only IsPrimary changes, becoming
        // false when the body or its IsPrimary is null. The preset is kept, the association limit
        // is not checked and no cache entries are cleared in this branch.
        if (association != null)
        {
            association.IsPrimary = request?.IsPrimary ?? default(bool);
            await db.SaveChangesAsync();
            return new OkObjectResult(new AddElevatorAssociationResponse() { ElevatorId = elevatorId, Id = id });
        }
        // check the camera exists and has permission
        var camera = await db.CameraIntegrators.FilterActorByPermission(adminSession, Permissions.CameraIntegration, Permissions.ReadWrite).SelectMany(e => e.Cameras).Include(e => e.CameraIntegrator).
            Where(a => a.Id == id).FirstOrDefaultAsync();

        if (camera == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new[] { "Id" }));

        // The per-integrator limit is read by reflection from the
        // CameraIntegratorConfigurationAttribute on the enum member whose name matches the
        // integrator's IntegratorType.
        var cameraIntegrator = camera.CameraIntegrator.IntegratorType;
        var cameraInterface = typeof(CameraIntegratorType).GetMember(cameraIntegrator.ToString())
                .First().GetCustomAttributes(typeof(CameraIntegratorConfigurationAttribute), true)
                .Select(a => (CameraIntegratorConfigurationAttribute)a)
                .FirstOrDefault();

        // Counts every existing association of the elevator, whatever camera it belongs to. With a
        // limit of 4, four existing links reject the request with a validation error naming the
        // limit, while three allow a fourth.
        if (elevator.Associations.Count >= cameraInterface.MaxCameraToDeviceAssociatons)
        {
            return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.CameraMaxAssociations,
                cameraInterface.MaxCameraToDeviceAssociatons), new[] { "Id" }));

        }

        // A preset of "0" is stored as "1" and any other value is kept as given. With no request
        // body the preset is null, because null differs from "0".
        association = new CameraAssociation
        {
            Elevator = elevator,
            Camera = camera,
            IsPrimary = request?.IsPrimary ?? default(bool),
            CameraPreset = request?.CameraPreset != "0" ? request?.CameraPreset : "1"
        };

        db.CameraAssociations.Add(association);
        await db.SaveChangesAsync();

        // Keys are scoped by tenant. The reader key is cleared only when the elevator has a
        // reader, and one floor key is cleared per loaded floor. These are the same keys the
        // removal endpoint clears.
        _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Elevator::{elevator.Id}");
        if (elevator.ReaderId != null)
            _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Reader::{elevator.ReaderId}");

        foreach (var floor in elevator.Floors)
        {
            _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Floor::{floor.Id}");
        }

        return new OkObjectResult(new AddElevatorAssociationResponse() { ElevatorId = elevatorId, Id = id });

    }

    /// <summary>
    /// Remove association between elevator and camera.
    /// </summary>
    /// <param name="elevatorId">ID of the elevator.</param>
    /// <param name="id">ID of the camera.</param>
    [HttpDelete("elevator/{elevatorId}/camera/{id}", Name = "RemoveElevatorCameraAssociation")]
    [SwaggerResponse(200, SwaggerResponseType.Schema, typeof(RemoveElevatorAssociationResponse), Description = "Removed")]
    [SwaggerResponse(400, SwaggerResponseType.Schema, typeof(ApiBadRequestResponse), Description = "Bad request, see message for more details.")]
    [SwaggerResponse(404, SwaggerResponseType.Schema, typeof(ApiNotFoundResponse), Description = "Not found, see message for more details.")]
    public async Task<ActionResult<RemoveElevatorAssociationResponse>> RemoveElevatorAssociation([FromRoute, Required] int elevatorId, [FromRoute, Required] int id)
    {
        await using var db = await GetDb();
        var adminSession = await GetAdminSession();

        // Unlike the add path, the soft-delete and permission filters here apply to the elevator
        // panel rather than to each elevator, before the query flattens to elevators.
        var elevator = await db.Panels.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).FilterSoftDeleted().FilterDevicesByPermission<ElevatorPanel>(adminSession, Permissions.ReadWrite)
           .Include(a =>a.Elevators).ThenInclude(e => e.Associations).ThenInclude(e => e.Camera ).ThenInclude(e => e.CameraIntegrator).Include(a => a.Elevators).ThenInclude(e => e.Floors).SelectMany(a => a.Elevators).Where(a => a.Id == elevatorId).FirstOrDefaultAsync();

        if (elevator == null)
            return new NotFoundObjectResult(elevatorId);

        // Collects every association with this camera id, so duplicate rows for the same camera
        // are all removed together. If there are none, the result is a 404 carrying the camera id
        // rather than the elevator id.
        var existing = elevator.Associations.Where(a => a.CameraId == id).ToList();

        if (existing == null || !existing.Any())
            return new NotFoundObjectResult(id);

        foreach (var removeassociation in existing)
        {
            db.CameraAssociations.Remove(removeassociation);
        }

        // A single save commits all removals before any cache entry is cleared.
        await db.SaveChangesAsync();

        _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Elevator::{elevator.Id}");

        if (elevator.ReaderId != null)
            _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Reader::{elevator.ReaderId}");

        foreach (var floor in elevator.Floors)
        {
            _panelDataManager.ClearCacheEntry(adminSession.TenantId, $"Comm::CameraIntegration::Floor::{floor.Id}");
        }

        return new OkObjectResult(new RemoveElevatorAssociationResponse() { ElevatorId = elevatorId, Id = id });
    }
}
