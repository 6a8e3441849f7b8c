/*
 * Returns the live status of one reader, looked up by id, over HTTP GET. It builds two queries:
 * readers on door panels, and readers attached to elevators. Each drops soft-deleted rows and
 * readers whose parent panel is deleted, and keeps only what the session's permissions allow. The
 * two are unioned and searched for the id, then the reader's entry is fetched from the status
 * tracker using tenant, parent panel and index on panel.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.LongQuery;
using ProtectorNet.WebServices.ModelHelpers;
using ProtectorNet.Lang;
using ProtectorNet.STID.Server.Requests;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Notifications;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DoorsService
{
	[ServiceDescription("Doors Service", "Manage doors and readers")]
	[Authorize(AuthenticationSchemes = "Cookies,apikey")] // Bearer token is added on startup based on app settings. See startup.cs file.
	public partial class DoorsController : SydeRo
	{
		/// <summary>
		/// AllowAnonymous lifts the class-level Authorize requirement for this action, so the
		/// ApiKeyAuth attribute's machine-login permission applies instead.
		/// </summary>
		[AllowAnonymous]
		[ApiKeyAuth(MachineLoginPermissions.ViewReader, SecurableOperation.ReadReaderMachineLogin)]
		[HttpGet("Readers/{id}/Status")]
		public async Task<IActionResult> GetReaderStatus(int id, CancellationToken ct)
		{
			var db = await this.GetDb();
			// The session supplies both the permission filters below and the tenant for the status
			// lookup.
			var session = await GetAdminSession();

			// Readers attached to Door panels
			var controllerDoorReaders = db.Readers
						.Include(e => e.ReaderAction)
						.Include(e => e.ReaderTSAction0)
						.Include(e => e.ReaderTSAction1)
						.Include(e => e.ReaderTSAction2)
						.Include(e => e.ReaderTSAction3)
						.Include(e => e.ReaderTSAction4)
						.FilterSoftDeleted()
						.FilterDoorReaderByPermission(session, Db.Permissions.Reader | Db.Permissions.Query)
						.Where(e => e.ParentPanel is Db.DoorPanel && e.ParentPanel.DeletedOn == null);

			// For elevator readers the permission check runs against the elevator device, not the
			// reader itself.
			var elevatorReaders = db.Elevators
						.Include(e => e.Reader)
							.ThenInclude(e => e.ReaderAction)
						.Include(e => e.Reader)
							.ThenInclude(e => e.ReaderTSAction0)
						.Include(e => e.Reader)
							.ThenInclude(e => e.ReaderTSAction1)
						.Include(e => e.Reader)
							.ThenInclude(e => e.ReaderTSAction2)
						.Include(e => e.Reader)
							.ThenInclude(e => e.ReaderTSAction3)
						.Include(e => e.Reader)
							.ThenInclude(e => e.ReaderTSAction4)
						.FilterSoftDeleted()
						.Where(e => e.ReaderId != null && e.ParentPanel.DeletedOn == null)
						.FilterDevicesByPermission(session, Db.Permissions.Elevator | Db.Permissions.Query)
						.Select(e => e.Reader);

			// Union lets a reader be found whichever way it is attached, and removes duplicates.
			IQueryable<Db.Reader> readers = controllerDoorReaders.Union(elevatorReaders);

			var reader = await readers.FirstOrDefaultAsync(e => e.Id == id, ct);

			// A reader hidden by the permission filters also lands here, so it answers the same as
			// a missing id.
			if (reader == null)
			{
				return ReturnNotFoundError("id", id);
			}

			// The cast yields null when the child at that index is not a ReaderStatusEntity.
			var statusEntity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, reader.ParentPanelId, StatusEntityCategory.ControllerDoor, reader.IndexOnPanel) as ReaderStatusEntity;

			if (statusEntity == null)
			{
				return ReturnNotFoundError("id", id);
			}
			return Ok(statusEntity);
		}
	}
}
