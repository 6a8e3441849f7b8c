/*
 * Links a camera to an elevator for the calling session's tenant. The elevator is loaded through a
 * permission-filtered panel query, and then either an existing link's primary flag is updated or
 * the camera is checked and a new link is created. Only the creation path clears cached camera
 * entries keyed by the elevator, its reader and its floors.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.CameraIntegrationService;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
	
	public partial class CameraAssociationService : SydeRo
	{
		#region Elevator Association

		[HttpPost("/api/Elevators/{ElevatorId}/Cameras/{Id}")]
		[RequiresAccessToAnyPartition(Permissions.Manage_Elevator_Cameras)]
		[ServiceReturnType(typeof(AddElevatorAssociationResponse))]
		public async Task<ActionResult<AddElevatorAssociationResponse>> AddElevatorAssociation([FromRoute] int elevatorId, [FromRoute] int id, [FromBody] AddElevatorAssociation request)
		{
			var _id = id;
			var _elevatorId = elevatorId;

			using (var db = await GetDb())
			{
				var session = await GetAdminSession();
				// Associations are included for the duplicate check below, and Floors for the
				// cache clearing after creation. The permission filter runs before the id match,
				// so an elevator the session cannot see returns the same 404 as a missing one.
				var elevator = await db.Panels.Where(t => t is ElevatorPanel)
					.Include(a => (a as ElevatorPanel).Elevators)
					.ThenInclude(e => e.Associations)
					.Include(a => (a as ElevatorPanel).Elevators)
					.ThenInclude(e => e.Floors)
					.Select(a => (ElevatorPanel)a)
					.FilterSoftDeleted()
					.SelectMany(a => a.Elevators)
					.FilterSoftDeleted()
					.FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Manage_Elevator_Cameras)
					.Where(a => a.Id == _elevatorId).FirstOrDefaultAsync();
				if (elevator == null)
				{
					return new NotFoundObjectResult(_elevatorId);
				}

				var association = elevator.Associations.Where(a => a.CameraId == _id).FirstOrDefault();
				// An existing link only has IsPrimary rewritten, and its preset is kept. A missing
				// body sets IsPrimary to false, and no cache entries are cleared on this path.
				if (association != null)
				{
					association.IsPrimary = request?.IsPrimary ?? false;
					await db.SaveChangesAsync();
					return new OkObjectResult(new AddElevatorAssociationResponse()
					{
						ElevatorId = _elevatorId,
						Id = _id,
					});
				}

				// The camera is reached through its integrator, so the integrator's permission and
				// soft-delete filters apply along with the camera's own soft-delete filter. A miss
				// yields a validation error on Id, not a 404.
				var camera = await db.CameraIntegrators
					.FilterSoftDeleted()
					.FilterActorByPermission(session, Permissions.View_Camera_Systems, Permissions.View_Cameras)
					.SelectMany(e => e.Cameras)
					.Include(e => e.CameraIntegrator)
					.FilterSoftDeleted()
					.Where(a => a.Id == _id).FirstOrDefaultAsync();
				if (camera == null)
				{
					return await BaseController.ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.CameraNotFound, new[] { "Id", }));
				}

				var assoc = new CameraAssociation()
				{
					Elevator = elevator,
					Camera = camera,
					IsPrimary = request?.IsPrimary ?? false,
					CameraPreset = request?.CameraPreset != "0" ? request?.CameraPreset : "1",
				};
				db.CameraAssociations.Add(assoc);
				await db.SaveChangesAsync();
				// Cache keys are scoped by tenant, and the reader key is cleared only when the
				// elevator has a reader.
				_panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Elevator::" + elevator.Id);
				if (elevator.ReaderId != null) _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + elevator.ReaderId);
				foreach (var floor in elevator.Floors)
				{
					_panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Floor::" + floor.Id);
				}

				return new OkObjectResult(new AddElevatorAssociationResponse()
				{
					ElevatorId = _elevatorId,
					Id = _id,
				});
			}
		}
		#endregion
	}
}
