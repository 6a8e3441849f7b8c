/*
 * Answers GET requests for card readers by building a single deferred database query. Readers on
 * door and Assa panels, and readers on elevators, are each limited to what the session's
 * administrator may see. Either set can be narrowed to PRS master models, and the two are then
 * merged. Panel, partition, site and the request's optional filter are applied to the merged
 * query, which is projected into flat wrapper rows. The query is handed to the shared paging
 * helper with a default ascending sort by name, so it only runs against the database there.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;using Microsoft.Extensions.Options;using Newtonsoft.Json;using Newtonsoft.Json.Converters;using Newtonsoft.Json.Serialization;using ProtectorNet.Auth;using ProtectorNet.Auth.Abstract;using ProtectorNet.CacheTools;using ProtectorNet.CommonActors;using ProtectorNet.Config.Abstract;using ProtectorNet.Db;using ProtectorNet.Email;using ProtectorNet.Licensing.Abstract;using ProtectorNet.ModelBinder;using ProtectorNet.MultiTenant.Database;using ProtectorNet.Notifications.Abstract;using ProtectorNet.RealTime.Abstract;using ProtectorNet.Reports;using ProtectorNet.StatusManager.Abstract;using ProtectorNet.WebAPI.Common;using ProtectorNet.WebAPI.Common.DTOs;using ProtectorNet.AdminActivity;using ProtectorNet.Controllers.Gen1;using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Health.Abstract;

using ProtectorNet.NCE;
using ProtectorNet.Assa.Session.Abstract;

using MigraDoc.DocumentObjectModel;
using Microsoft.AspNetCore.Http;


using System.Data;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace ProtectorNet.WebServices.DoorsService
{
	[Authorize(AuthenticationSchemes = CookieAuthenticationDefaults.AuthenticationScheme + "," + "apikey" + "," + "odysseykey")]
	public partial class DoorsController: SydeRo
	{
		/// <summary>
		/// Five routes share this one action. Route segments absent from the matched route leave
		/// panelId, permission or readerSource null, so GET /api/Readers supplies none of them from
		/// the path.
		/// </summary>
		[HttpGet]
		[Route("/api" + "/Readers")]
		[Route("/api" + "/Readers/ByPrivilege/{permission}")]
		[Route("/api" + "/{readerSource}/Readers/{permission}")]
		[Route("/api" + "/Panels/{panelId}/Readers")]
		[Route("/api" + "/Panels/{panelId}/Readers/ByPrivilege/{permission}")]
		public async Task<Microsoft.AspNetCore.Mvc.ActionResult<IPagedResultSet<ReaderPanelTypeWrapper>>> QueryReaders(
			[FromRoute] int? panelId, [FromRoute] Permissions? permission,
			[FromQuery] QueryReaders request, [FromRoute] QueryReaders.ReaderSourceTypes? readerSource)
		{
			// The using declaration keeps the context alive until the method returns, which covers
			// the awaited paging call that actually executes the query.
			using var db = await GetDb();
			var session = await GetAdminSession();

			// A reader source in the route takes precedence over the one in the query string; with
			// neither, both door and elevator readers are included.
			readerSource = readerSource ?? request.ReaderSource;

			IQueryable<Reader> hardwareReaders = null;
			// Door readers are built when no source is given or when Doors or PRS is flagged. Only
			// readers whose parent panel is an undeleted DoorPanel or AssaDSR are kept.
			if(readerSource == null || readerSource.Value.HasFlag(ProtectorNet.WebServices.DoorsService.QueryReaders.ReaderSourceTypes.Doors) || readerSource.Value.HasFlag(ProtectorNet.WebServices.DoorsService.QueryReaders.ReaderSourceTypes.PRS))
				hardwareReaders = db
					.Readers
					.Include(e => e.ReaderAction)
					.Include(e => e.ReaderTSAction0)
					.Include(e => e.ReaderTSAction1)
					.Include(e => e.ReaderTSAction2)
					.Include(e => e.ReaderTSAction3)
					.Include(e => e.ReaderTSAction4)
					.FilterSoftDeleted()
					.FilterDoorReaderByPermission(session, Permissions.View_Doors, permission)
					.Where(e =>
						(e.ParentPanel is DoorPanel && e.ParentPanel.DeletedOn == null)
						|| (e.ParentPanel is AssaDSR && e.ParentPanel.DeletedOn == null)
					);

			// When PRS is flagged, door readers narrow to the two PRS door master models even if
			// Doors is also flagged. hardwareReaders is never null here, because the PRS flag also
			// satisfied the condition above.
			if (readerSource != null && readerSource.Value.HasFlag(ProtectorNet.WebServices.DoorsService.QueryReaders.ReaderSourceTypes.PRS))
			{
				hardwareReaders = hardwareReaders
					.Where(e => e.ParentPanel.PanelModel == "PRS-Door-Master" || e.ParentPanel.PanelModel == "PRS-Door-Master-OSDP");
			}


			IQueryable<Reader> elevatorReaders = null;
			// Elevator readers are reached through the Elevators set. Elevators without a reader
			// or on a deleted panel are dropped, and permission is checked against the elevator
			// floor permission. Only after that is each elevator mapped to its reader.
			if (readerSource == null || readerSource.Value.HasFlag(ProtectorNet.WebServices.DoorsService.QueryReaders.ReaderSourceTypes.Elevators) || readerSource.Value.HasFlag(ProtectorNet.WebServices.DoorsService.QueryReaders.ReaderSourceTypes.PRS))
				elevatorReaders =
					db
					.Elevators
					.Include(e => e.Reader).ThenInclude(e => e.ReaderAction)
					.Include(e => e.Reader).ThenInclude(e => e.ReaderTSAction0)
					.Include(e => e.Reader).ThenInclude(e => e.ReaderTSAction1)
					.Include(e => e.Reader).ThenInclude(e => e.ReaderTSAction2)
					.Include(e => e.Reader).ThenInclude(e => e.ReaderTSAction3)
					.Include(e => e.Reader).ThenInclude(e => e.ReaderTSAction4)
					.FilterSoftDeleted()
					.Where(e => e.ReaderId != null && e.ParentPanel.DeletedOn == null)
					.FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, permission)
					.Select(e => e.Reader);

			// Applies the same PRS narrowing as for doors, but with the elevator master model.
			if (readerSource != null && readerSource.Value.HasFlag(ProtectorNet.WebServices.DoorsService.QueryReaders.ReaderSourceTypes.PRS))
			{

				elevatorReaders = elevatorReaders
					.Where(e => e.ParentPanel.PanelModel == "PRS-Elevator-Master");
			}

			IQueryable <Reader> allReaders = null;
			// Merges whichever branches were built. With both, Union becomes a SQL UNION, so a
			// reader reached through both branches appears once. For example, source
			// Doors|Elevators yields the union, while source Elevators alone yields only
			// elevatorReaders.
			if (hardwareReaders != null && elevatorReaders == null)
				allReaders = hardwareReaders;
			else if (elevatorReaders != null && hardwareReaders == null)
				allReaders = elevatorReaders;
			else if (hardwareReaders != null && elevatorReaders != null)
				allReaders = hardwareReaders.Union(elevatorReaders);
			else
				allReaders = db.Readers.Where(e => false);

			// The panel, partition and site filters test the reader's parent panel. They run after
			// the merge, so they act on door and elevator readers alike.
			if(panelId != null)
				allReaders = allReaders
					.Where(e => e.ParentPanelId == panelId);

			//Handle receiving the partition object
			if (request.PartitionId.HasValue)
				allReaders = allReaders
					.Where(e => e.ParentPanel.PartitionId == request.PartitionId.Value);

			if (request.SiteId.HasValue)
				allReaders = allReaders
					.Where(e => e.ParentPanel.SiteId == request.SiteId.Value);

			// Projects each reader into a flat row that carries the parent panel's model and name
			// rather than the panel entity. The action entities are returned as nested objects
			// alongside their ids.
			var rows = allReaders
					.OptionalFilter(request.Filter)
					.Select(a => new ReaderPanelTypeWrapper
					{
						PanelTypeId = a.ParentPanel.PanelModel,
						Id = a.Id,
						BackToBackFilterEnabled = a.BackToBackFilterEnabled,
						BackToBackInterferenceInterval = a.BackToBackInterferenceInterval,
						BlockKeypadAfter5Attempts = a.BlockKeypadAfter5Attempts,
						DeletedOn = a.DeletedOn,
						Description = a.Description,
						IndexOnPanel = a.IndexOnPanel,
						Name = a.Name,
						ReaderActionId = a.ReaderActionId,
						ReaderAction = a.ReaderAction,
						ParentPanelId = a.ParentPanelId,
						ParentPanel = a.ParentPanel.Name,
						ReaderActionValidUserOnly = a.ReaderActionValidUserOnly,
						KeypadEnabled = a.KeypadEnabled,
						KeyPadInterval = a.KeyPadInterval,
						ReaderInputInterval = a.ReaderInputInterval,
						ReaderTSAction0 = a.ReaderTSAction0,
						ReaderTSAction0Id = a.ReaderTSAction0Id,
						ReaderTSAction1 = a.ReaderTSAction1,
						ReaderTSAction1Id = a.ReaderTSAction1Id,
						ReaderTSAction2 = a.ReaderTSAction2,
						ReaderTSAction2Id = a.ReaderTSAction2Id,
						ReaderTSAction3 = a.ReaderTSAction3,
						ReaderTSAction3Id = a.ReaderTSAction3Id,
						ReaderTSAction4 = a.ReaderTSAction4,
						ReaderTSAction4Id = a.ReaderTSAction4Id,
						SameCardFilterInterval = a.SameCardFilterInterval,
						SpecialActionCode0Val = a.SpecialActionCode0Val,
						SpecialActionCode1Val = a.SpecialActionCode1Val,
						SpecialActionCode2Val = a.SpecialActionCode2Val,
						SpecialActionCode3Val = a.SpecialActionCode3Val,
						SpecialActionCode4Val = a.SpecialActionCode4Val,
						TripleSwipeEnabled = a.TripleSwipeEnabled,
						UserActionDisable = a.UserActionDisable,
						BitField = a.BitField,
						CustomerId = a.CustomerId
					});

			// The default ordering is ascending by reader name, and the request is passed along
			// with the still-unexecuted rows query.
			return Ok(await DefaultPagedResponse(rows, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Reader.Name))));
		}
	}
}
