/*
 * Creates one object on a floor map through a single POST action and returns the new object's Id.
 * It first finds the map through partitions the admin may use for Maps, then fills a MapObject
 * with the request's type, coordinates and Data. A switch on the type checks that the linked door,
 * floor, camera, input, output, area or intercom exists and is permitted, and copies its Id. Any
 * failed check returns a validation error before anything is added. Only after the switch does the
 * object join the map and get saved with an activity record.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.MapsService
{
	public partial class MapsController : SydeRo
	{
		#region Maps

		/// <summary>
		/// The admin needs Maps permission in at least one partition to reach this action, and each
		/// lookup below narrows further by partition.
		/// </summary>
		[HttpPost("/api/Maps/{mapId}/Objects")]
		[RequiresAccessToAnyPartition(Db.Permissions.Edit_Maps)]
		public async Task<ActionResult<GenericAddResponse>> Post([FromRoute] int mapId, [FromBody] AddMapObject request)
		{
			// The context is disposed when the method returns, so every query and the save must
			// finish inside this call.
			using var db = await GetDb();
			var adminSession = await GetAdminSession();

			// The map is reached from partitions passed through FilterPartitionByPermission and
			// FilterSoftDeleted, so a map the admin cannot see gives the same MapNotFound as an Id
			// that does not exist.
			var map = await db.Partitions
				.FilterPartitionByPermission(adminSession, Db.Permissions.Edit_Maps)
				.FilterSoftDeleted()
				.SelectMany(e => e.Maps)
				.FirstOrDefaultAsync(e => e.Id == mapId);
			if (map == null)
				return await ReturnValidationError(request,
					new ValidationResult(Validation.MapNotFound, new[] { "MapId" }));

			// Type, coordinates and Data are copied for every type; the switch then sets exactly
			// one link Id. A Type with no case in the switch is saved with only these fields.
			var obj = new MapObject
			{
				MapId = mapId,
				Type = request.Type,
				X = request.X,
				Y = request.Y,
				Z = request.Z,
				Data = request.Data
			};

			// In each case a null Id in the request and a failed lookup return the same validation
			// error, so callers cannot tell "not supplied" from "not found or not permitted".
			switch (request.Type)
			{
				case MapObjectType.MonitoredDoor:
					if (request.MonitoredDoorId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));

					// A monitored door must sit on an IO panel, pass the Doors permission filter
					// with Maps, and be a MonitoredDoor; a door Id of another subtype or on
					// another panel type fails as DoorNotFound.
					DoorBase md;
					// Special case for Monitored Doors
					if ((md = await db.Sites.FilterSoftDeleted()
						.SelectMany(e => e.Panels).Where(t => t is IOPanel).FilterSoftDeleted() // IO Panel
						.SelectMany(e => e.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Db.Permissions.View_Doors, Db.Permissions.Edit_Maps)
						.Where(t => t is MonitoredDoor).FilterSoftDeleted()
							.FirstOrDefaultAsync(e => e.Id == request.MonitoredDoorId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
					// Only the Id is stored, so the object refers to the device and holds no copy
					// of it.
					obj.DoorId = md.Id;
					break;

				case MapObjectType.SchlageLockset:
					if (request.SchlageLocksetId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));

					// Same pattern as the monitored door, but the panel must be a SchlageGateway
					// and the door a SchlageLock.
					DoorBase sl;
					if ((sl = await db.Sites.FilterSoftDeleted()
						.SelectMany(e => e.Panels).Where(t => t is SchlageGateway).FilterSoftDeleted() // Schlage Gateway
						.SelectMany(e => e.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Db.Permissions.View_Doors, Db.Permissions.Edit_Maps)
						.Where(t => t is SchlageLock).FilterSoftDeleted()
							.FirstOrDefaultAsync(e => e.Id == request.SchlageLocksetId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
					obj.DoorId = sl.Id;
					break;

				case MapObjectType.EvoSaffireLockset:
					if (request.EvoSaffireLocksetId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));

					// Unlike the cases above, the panel type is not restricted here; only the
					// door's type must be EvoSaffireLockset.
					DoorBase esl;
					// Special case for EvoSaffireLockset
					if ((esl = await db.Sites.FilterSoftDeleted()
						.SelectMany(e => e.Panels).FilterSoftDeleted()
						.SelectMany(e => e.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Db.Permissions.View_Doors, Db.Permissions.Edit_Maps)
						.Where(t => t is EvoSaffireLockset).FilterSoftDeleted()
							.FirstOrDefaultAsync(e => e.Id == request.EvoSaffireLocksetId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
					obj.DoorId = esl.Id;
					break;

				case MapObjectType.LocksetIntegrationDoor:
					if (request.LocksetIntegrationDoorId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));

					// Like the Evo case, any panel type is accepted and only the door type
					// LocksetIntegrationDoor is checked.
					DoorBase li;
					if ((li = await db.Sites.FilterSoftDeleted()
						.SelectMany(e => e.Panels).FilterSoftDeleted()
						.SelectMany(e => e.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Db.Permissions.View_Doors, Db.Permissions.Edit_Maps)
						.Where(t => t is LocksetIntegrationDoor).FilterSoftDeleted()
							.FirstOrDefaultAsync(e => e.Id == request.LocksetIntegrationDoorId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
					obj.DoorId = li.Id;
					break;

				case MapObjectType.UnmanagedDoor:
					if (request.UnmanagedDoorId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));

					// Unmanaged doors are looked up under IO panels, the same panel type as
					// monitored doors, but must be of type UnmanagedDoor.
					DoorBase ud;

					// Special case for UnmanagedDoor
					if ((ud = await db.Sites.FilterSoftDeleted()
						.SelectMany(e => e.Panels).Where(t => t is IOPanel).FilterSoftDeleted() // IO Panel
						.SelectMany(e => e.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Db.Permissions.View_Doors, Db.Permissions.Edit_Maps)
						.Where(t => t is UnmanagedDoor).FilterSoftDeleted()
							.FirstOrDefaultAsync(e => e.Id == request.UnmanagedDoorId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
					obj.DoorId = ud.Id;
					break;

				case MapObjectType.Door:
					if (request.DoorId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));

					// A plain Door must come from a DoorPanel; the Where on t is Door keeps only
					// rows of type Door.
					DoorBase d;
					if ((d = await db.Sites.FilterSoftDeleted()
						.SelectMany(e => e.Panels).Where(t => t is DoorPanel).FilterSoftDeleted() // Door Panel
						.SelectMany(e => e.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Db.Permissions.View_Doors, Db.Permissions.Edit_Maps)
						.Where(t => t is Door).FilterSoftDeleted()
							.FirstOrDefaultAsync(e => e.Id == request.DoorId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.DoorNotFound, new[] { nameof(request.DoorId) }));
					obj.DoorId = d.Id;
					break;

				case MapObjectType.Floor:
					if (request.FloorId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.ElevatorNotFound, new[] { nameof(request.FloorId) }));

					// Special case for Floor
					Floor f;
					// The floor is found through elevator panels and their elevators, with the
					// Elevators permission checked on the elevator rather than on the floor; the
					// stored link is FloorId, not an elevator Id.
					if ((f = await db.Sites
						.SelectMany(e => e.Panels).Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).FilterSoftDeleted()
						.SelectMany(e => e.Elevators).FilterSoftDeleted()
						.FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Db.Permissions.View_Elevators, Db.Permissions.Edit_Maps)
						.SelectMany(e => e.Floors).FirstOrDefaultAsync(f => f.Id == request.FloorId)!) == null) return await ReturnValidationError(request,
							new ValidationResult(Validation.ElevatorNotFound, new[] { nameof(request.FloorId) }));
					obj.FloorId = f.Id;
					break;

				case MapObjectType.Camera:
					if (request.CameraId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.CameraNotFound, new[] { nameof(request.CameraId) }));
					// Special case for Camera
					Camera c;
					// Cameras are found through the camera integrators of each partition, and the
					// permission check is VideoConfiguration on the integrator, not on the camera
					// itself.
					if ((c = await db.Partitions.SelectMany(e => e.CameraIntegrators).FilterActorByPermission(adminSession, Db.Permissions.View_Camera_Systems, Db.Permissions.Edit_Maps)
						.SelectMany(e => e.Cameras)
							.FirstOrDefaultAsync(e => e.Id == request.CameraId.Value)!) == null) return await ReturnValidationError(request,
								new ValidationResult(Validation.CameraNotFound, new[] { nameof(request.CameraId) }));
					obj.CameraId = c.Id;
					break;

				case MapObjectType.Input:
					if (request.InputId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.InputNotFound, new[] { nameof(request.InputId) }));

					// Inputs are found through each panel's input configuration items, and the
					// Panels permission is checked on the panel that owns the item.
					PanelInputConfiguration pi;

					// Special case for InputConfiguration
					if ((pi = await db.Sites.SelectMany(e => e.Panels).FilterSoftDeleted()
							.FilterActorByPermission(adminSession, Db.Permissions.View_Panels, Db.Permissions.Edit_Maps)
							.SelectMany(e => e.InputConfigurationItems)
							.FirstOrDefaultAsync(e => e.Id == request.InputId.Value)!) == null) return await ReturnValidationError(request,
							new ValidationResult(Validation.InputNotFound, new[] { nameof(request.InputId) }));
					obj.InputId = pi.Id;
					break;

				case MapObjectType.Output:
					if (request.OutputId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.OutputNotFound, new[] { nameof(request.OutputId) }));

					// Outputs use the same panel permission check as inputs but search the relay
					// configuration items.
					PanelRelayConfiguration prc;
					// Special case for RelayConfiguration

					if ((prc = await db.Sites.SelectMany(e => e.Panels).FilterSoftDeleted()
							.FilterActorByPermission(adminSession, Db.Permissions.View_Panels, Db.Permissions.Edit_Maps)
							.SelectMany(e => e.RelayConfigurationItems)
							.FirstOrDefaultAsync(e => e.Id == request.OutputId.Value)!) == null) return await ReturnValidationError(request,
							new ValidationResult(Validation.OutputNotFound, new[] { nameof(request.OutputId) }));
					obj.OutputId = prc.Id;
					break;

				case MapObjectType.Area:
					if (request.AreaId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.AreaNotFound, new[] { nameof(request.AreaId) }));

					// The Access permission is checked on the site, and the area must belong to
					// one of the sites that pass.
					Area? a = await db.Sites.FilterActorByPermission(adminSession,
							Db.Permissions.View_Sites, Db.Permissions.Edit_Maps)
						.SelectMany(site => site.Areas).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == request.AreaId.Value);
					if (a == null) return await ReturnValidationError(request,
						new ValidationResult(Validation.AreaNotFound, new[] { nameof(request.AreaId) }));

					// Data holds the outline as JSON; a null Data, or JSON that deserializes to
					// null, ends as AreaNotDefined, while malformed JSON makes DeserializeObject
					// throw before this check.
					AreaDetails? area_details = request.Data == null ? null : JsonConvert.DeserializeObject<AreaDetails>(request.Data);
					if (area_details == null) return await ReturnValidationError(request,
						new ValidationResult(Validation.AreaNotDefined, new[] { nameof(request.Data) }));
					// An outline needs at least three points to enclose a region: three points
					// pass, two fail with AreaMinPoints.
					if (area_details.Points.Count < 3) return await ReturnValidationError(request,
						new ValidationResult(Validation.AreaMinPoints, new[] { nameof(request.Data) }));
						
					obj.AreaId = a.Id;
					break;

				case MapObjectType.Intercom:
					if (request.IntercomId == null)
						return await ReturnValidationError(request,
							new ValidationResult(Validation.NotFound, new[] { nameof(request.IntercomId) }));

					// Site is included because the permission filter reads the partition from
					// e.Site.PartitionId; the second selector gives the intercom's own Id, checked
					// against Intercoms with Maps.
					Intercom? intercom = await db
						.Intercoms
						.Include(e => e.Site)
						.FilterSoftDeleted()
						.FilterActorByPermission(adminSession, e => e.Site.PartitionId, e => e.Id, Db.Permissions.View_Intercoms, Db.Permissions.Edit_Maps)
						.FirstOrDefaultAsync(e => e.Id == request.IntercomId.Value);
					if (intercom == null) return await ReturnValidationError(request,
						new ValidationResult(Validation.NotFound, new[] { nameof(request.IntercomId) }));
					obj.IntercomId = intercom.Id;
					break;
			}

			// Adding through the map's collection ties the object to the map that was already
			// checked, alongside the MapId set above.
			map.Objects.Add(obj);
			// SaveLinked receives the same context, so the object and its Added activity
			// record are handed over together.
			await _adminActivityFactory.SaveLinked(db, obj, ActivityType.Added);
			// obj.Id is read only after SaveLinked, so the returned Id depends on that call having
			// saved the object.
			return new OkObjectResult(new GenericAddResponse { Id = obj.Id });
		}

		#endregion
	}
}
