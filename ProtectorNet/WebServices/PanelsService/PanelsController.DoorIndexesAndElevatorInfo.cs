/*
 * Reports which hardware slots on a panel are still unused, for an I/O panel's doors and an
 * elevator panel's card readers. Each endpoint opens a database context, resolves the admin
 * session, and finds the panel through site and panel queries that filter out soft-deleted rows
 * and rows the admin may not read. It then subtracts the occupied indexes from the panel's slot
 * range. Door slots use a fixed range of 0 to 15, while reader slots use the count from the panel
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	public partial class PanelsController : SydeRo
	{	
		#region Read

		[HttpGet("/api/Panels/{panelId}/AvailableUnmanagedDoorIndexes")]
		public async Task<ActionResult<GetAvailableUnmanagedDoorsIndexesResponse>> QueryAvailableUnmanagedDoorIndexes(
			[FromRoute]int panelId)
		{
			using (var db = await GetDb())
			{
				var session = await GetAdminSession();

				// A panel of another type, or one under a site the admin cannot read, comes back
				// as null, just like an unknown id.
				var hardwarePanel =
					await db.Sites.FilterActorByPermission(session, Permissions.View_Panels).FilterSoftDeleted().SelectMany(s => s.Panels)
						.Where(t => t is IOPanel).FilterSoftDeleted()
						.Where(p => p.Id == panelId)
						.Include(p => p.Doors)
						.Include(p => p.RelayConfigurationItems).FirstOrDefaultAsync();

				if (hardwarePanel == null)
					return await ReturnValidationError(panelId, new ValidationResult[] { new ValidationResult(Validation.PanelNotFound) });
				var availablePorts = new List<int>();
				// Soft-deleted doors do not hold a slot, so their index is offered again.
				var panelPorts = hardwarePanel.Doors.Where(e => !e.DeletedOn.HasValue).Select(e => e.IndexOnPanel);

				// With live doors at 0 and 3, the result is 1, 2, 4 through 15.
				for (int i = 0; i < 16; i++)
					if (!panelPorts.Contains(i))
						availablePorts.Add(i);

				return new OkObjectResult(new GetAvailableUnmanagedDoorsIndexesResponse()
				{
					DoorPorts = availablePorts
				});
			}
		}

		[HttpGet("/api/Panels/{panelId}/ElevatorInfo")]
		[HttpGet("/api/Panels/{panelId}/ElevatorInfo/{elevatorId}")]
        [HttpGet("/api/Panels/{panelId}/ByPrivilege/{permission}/elevatorInfo")]
        [HttpGet("/api/Panels/{panelId}/ByPrivilege/{permission}/elevatorInfo/{elevatorId}")]
        [SwaggerNotDocumented]
        public async Task<ActionResult<GetElevatorConnectionInfoResponse>> QueryElevatorInfo(
			[FromRoute]Permissions? permission,
            [FromRoute]int? elevatorId,
            [FromRoute]int panelId)
		{
			using (var db = await GetDb())
			{
				var session = await GetAdminSession();

				IQueryable<HardwarePanel> fromSession;

				// The includes load the elevators, their readers and the panel readers, so the
				// later lookups work on loaded collections. The optional route permission is
				// passed along with ReadElevator.
				fromSession = db.Sites
					 .Include("Panels.Elevators")
					 .Include("Panels.Elevators.Reader")
					 .Include("Panels.Readers")
					 .FilterSoftDeleted().SelectMany(s => s.Panels).FilterActorByPermission(session,
						Permissions.View_Elevators, permission);


				var hardwarePanel =
					await fromSession
						.Where(t => t is ElevatorPanel)
						.Select(a => ((ElevatorPanel)a))
						.FilterSoftDeleted()
						.Where(a => a.Id == panelId)
						.FirstOrDefaultAsync();


				if (hardwarePanel == null)
					return new NotFoundObjectResult(panelId);

				var panelModel = await _panelModelManager.FindPanelModel(hardwarePanel.PanelModel);

				List<int> availableCardReaderIndexes = new List<int>();
				Elevator matchingElevator =
					(elevatorId.HasValue ? hardwarePanel.Elevators.Where(e => e.Id == elevatorId.Value).FirstOrDefault() : null);

				// An elevator id that is not on this panel gives a 404 carrying that id.
				if (elevatorId.HasValue && (matchingElevator == null))
					return new NotFoundObjectResult(elevatorId.Value);

				var panelReaderIndexes = hardwarePanel.Readers.Cast<Reader>()
					.Where(r => r.DeletedOn == null)
					.Select(r => r.IndexOnPanel)
					.ToArray();

				// The loop counts down, so the list is in descending order. The chosen elevator's
				// own reader index stays available. With 4 readers supported, live readers at 0
				// and 2, and the elevator on 2, the result is 3, 2, 1.
				for (int i = (panelModel.NumOfReadersSupported - 1); i >= 0; i--)
					if (!panelReaderIndexes.Contains(i) || matchingElevator?.Reader?.IndexOnPanel == i)
						availableCardReaderIndexes.Add(i);

                return new OkObjectResult(
					new GetElevatorConnectionInfoResponse(panelModel, availableCardReaderIndexes));
            }
		}

		#endregion
	}
}
