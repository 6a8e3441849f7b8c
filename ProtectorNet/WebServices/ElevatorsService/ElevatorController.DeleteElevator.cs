/*
 * Deletes one elevator through an HTTP DELETE route, scoped to the caller's tenant database and
 * admin session. It loads the elevator with its floors, reader, camera associations and floor
 * OTRTimeZones, then marks changes on the tracked context. Cache keys and live status tracking are
 * cleared next, and a single SaveChangesAsync at the end persists the tracked work.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.ElevatorsService
{
	public partial class ElevatorController : SydeRo
	{

		

		/// <summary>
		/// The caller needs Create, Read or Edit rights in at least one partition to reach this
		/// method.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Delete_Elevators)]
		[HttpDelete(@"/api/Elevators/{id}")]
		public async Task<ActionResult<GenericDeleteResponse>> DeleteElevator([FromRoute] int id)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			// The Include paths eagerly load every collection the later loops walk, and
			// soft-deleted sites and panels are excluded.
			var hwPanelsQuery = db.Sites
				.Include("Panels.Elevators")
				.Include("Panels.Elevators.Floors")
				.Include("Panels.Elevators.Reader")
				.Include("Panels.Elevators.Associations")
				.Include("Panels.Elevators.Floors.OTRTimeZones")
				.FilterSoftDeleted()
				.SelectMany(a => a.Panels)
				.FilterSoftDeleted()
				;

			// Only elevator panels are kept, so an elevator the session lacks device permission
			// for returns 404, the same as a missing id.
			var elevatorQuery = hwPanelsQuery.Where(t => t is ElevatorPanel)
				.Select(a => (ElevatorPanel)a)
				.SelectMany(a => a.Elevators)
				.FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Delete_Elevators);

			var entity = await elevatorQuery.Where(a => a.Id == id).FirstOrDefaultAsync();
			if (entity == null)
			{
				return new NotFoundObjectResult(id);
			}

			//Removing floor
			foreach (var item in entity.Floors)
			{
				// Copies the zones before removal so the loop does not read the navigation
				// collection while entries are being deleted.
				List<FloorOneTimeRunTimeZone> Zones = item.OTRTimeZones.ToList();

				foreach (var oneTimeRunTimeZone in Zones)
				{
					//Removing schedule
					db.FloorOneTimeRunTimeZones.Remove(oneTimeRunTimeZone);
				}
				//remove associated map object
				await _databaseOperations.DeleteMapObjectsByFloor(db.Database.GetDbConnection(), item.Id);
				item.DoSoftDelete();
			}

			//removing reader
			if (entity.Reader != null)
				entity.Reader.DoSoftDelete();

			var cameraAssociations = entity.Associations.ToList();

			foreach (var item in cameraAssociations)
			{
				db.CameraAssociations.Remove(item);
			}


			entity.DoSoftDelete();

			_adminActivityFactory.Create(db, entity, ActivityType.Deleted);

			// For elevator 7 on panel 3 with reader 12, the keys cleared are Elevator::7,
			// Reader::12 and ElevatorForReader::3::12.
			_cacheClient.Remove(session.TenantId, $"Comm::CameraIntegration::Elevator::{entity.Id}");
			if (entity.ReaderId is not null)
			{
				_cacheClient.Remove(session.TenantId, $"Comm::CameraIntegration::Reader::{entity.ReaderId}");
				_cacheClient.Remove(session.TenantId, $"ElevatorForReader::{entity.ParentPanelId}::{entity.ReaderId}");
			}

			_statusTracker.RemoveChildStatusEntity(session.TenantId,ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, entity.ParentPanelId,ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Elevator, entity.Id);

			// Changes are saved only after the cache and status entries have already been cleared.
			await db.SaveChangesAsync();

			return new OkObjectResult(new GenericDeleteResponse());

		}
	}
}
