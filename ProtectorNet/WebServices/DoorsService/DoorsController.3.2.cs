/*
 * Exposes HTTP endpoints that read, create, update and soft-delete doors and their inside and
 * outside readers, which are stored through Entity Framework. Each action first gets the database
 * context and the admin session. It then walks from sites to panels to doors or readers, drops
 * soft-deleted rows, filters by the session's permission flags and picks the record by id. Write
 * actions open a transaction, change tracked entities, create an admin activity entry, then save
 * and commit; a return before the commit lets the using block dispose the transaction uncommitted.
 * Door mode and PIN-mode changes, and flagged reader changes, are first checked against the whole
 * parent panel through PanelChanges.CreateAndApplyChangeSet, and any errors it collects are
 * returned as a 400 response.
 */
#nullable enable
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.NCE;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.WebAPI;
using ProtectorNet.Database.SQL;
using System.Net.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using ProtectorNet.Email;
using ProtectorNet.ModelBinder;
using System.Net.Mail;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.StatusManagement;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebServices.DoorsService
{

	///--- Doors
	///
	///A Door has an "inside reader" and optionally an "outside reader" (read heads if those terms are more familiar). To open the door, the user must present their credential at one or the other. Presenting an access card is done
	///by holding the card up to the reader.Presenting a biometric is acomplished by typing the user's badge number on the reader's keypad, followed by * and then the biometric (fingerprint or palm print)
	///Readers are always physically attached to a door, so while we do manange it as if it were a separate object, do keep this association in mind when choosing IDs etc.
	[ServiceDescription("Doors Service", description: "Manage doors and readers")]
	[Authorize(AuthenticationSchemes = "Cookies,apikey")]
	public class DoorsController : SydeRo
	{
		/// <summary>
		/// Used by Delete to remove the map objects that belong to a door, passing the context's
		/// database connection and the door id.
		/// </summary>
		private readonly IDatabaseOperations _databaseOperations;

		/// <summary>
		/// Returns one reader with its reader action and its five time-span actions loaded. Which
		/// query is used depends on the model of the reader's parent panel: elevator readers are
		/// reached and permission-checked through their elevator, and all other readers through the
		/// site, panel and door-reader filters.
		/// </summary>
		[HttpGet("/api/Readers/{Id}")]
		public async Task<ActionResult<GenericFindResponse<Reader>?>> GetReader([FromRoute] int id)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// Reads only the parent panel's model for a non-deleted reader. A null result means
			// there is no such reader, or the model is null, and it gives the structured not-found
			// error before any permission filter runs.
			var panelModel = await db.Readers.FilterSoftDeleted().Where(e => e.Id == id).Select(e => e.ParentPanel.PanelModel).FirstOrDefaultAsync();
			if (panelModel == null) return ReturnNotFoundError("id", id);

			Reader? record;
			// For elevator panel models the reader is found through the elevator that references
			// it. The permission filter therefore applies to the elevator record, with the
			// panel-features and control-devices flags.
			if (PanelModelHelpers.ELEVATOR_TYPES.Contains(panelModel))
			{
				record = await db.Elevators
				.FilterSoftDeleted()
				.Where(e => e.ReaderId == id)
				.FilterDevicesByPermission(session, Permissions.PanelFeaturesSection | Permissions.ControlDevices)
				.Select(e => e.Reader)
				.Include(a => a!.ReaderAction)
				.Include(a => a!.ReaderTSAction0)
				.Include(a => a!.ReaderTSAction1)
				.Include(a => a!.ReaderTSAction2)
				.Include(a => a!.ReaderTSAction3)
				.Include(a => a!.ReaderTSAction4)
				.FirstOrDefaultAsync();
			}
			else
			{
				// For other panels the reader is reached from site to panel to reader, and
				// soft-deleted rows are dropped at each level. A reader under a deleted site or
				// panel is not returned, even if its own row is live.
				record = await db
				.Sites
				.FilterSoftDeleted()
				.SelectMany(a => a.Panels)
				.FilterSoftDeleted()
				.SelectMany(a => a.Readers)
				.FilterSoftDeleted()
				.FilterDoorReaderByPermission(session, Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection)
				.Where(a => a.Id == id)
				.Include(a => a!.ReaderAction)
				.Include(a => a!.ReaderTSAction0)
				.Include(a => a!.ReaderTSAction1)
				.Include(a => a!.ReaderTSAction2)
				.Include(a => a!.ReaderTSAction3)
				.Include(a => a!.ReaderTSAction4)
				.FirstOrDefaultAsync();

			}

			// A reader removed by the permission filter and a missing one both end here as a 404
			// that carries only the id. This is a different response shape from the structured
			// error returned by the panel-model check.
			if (record == null) return new NotFoundObjectResult(id);
			return new OkObjectResult(new GenericFindResponse<Reader>(record));
		}

		/// <summary>
		/// Lists the group assignments of a door reader and keeps only those whose user time zone
		/// has no DeletedOn value. An unknown reader id, or one removed by the permission filter,
		/// yields an empty list with status 200 rather than a 404.
		/// </summary>
		[HttpGet("/api/Readers/AssignedGroups/{Id}")]
		public async Task<ActionResult<GenericFindResponse<APGReaderAssignment>>> GetAssignedGroups([FromRoute] int id)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			var query =
				await db.Sites
					.FilterSoftDeleted()
					.SelectMany(a => a.Panels)
					.FilterSoftDeleted()
					.SelectMany(a => a.Readers)
					.FilterDoorReaderByPermission(session, Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection, default(Permissions))
					.FilterSoftDeleted()
					.Where(e => e.Id == id)
					.SelectMany(e => e.AssignedToGroups)
					.Where(e => e.UserTimeZone.DeletedOn == null)
					.ToListAsync();

			var result = query.ToList();
			return new OkObjectResult(new GenericFindResponse<ICollection<APGReaderAssignment>>(result));
		}

		/// <summary>
		/// Builds an EnumResponse for ReaderSpecialActionCode without reading the database or the
		/// admin session.
		/// </summary>
		[ServiceReturnType(typeof(EnumResponse<ReaderSpecialActionCode>))]
		[HttpGet("/api/Doors/SpecialActionCodes")]
		[SwaggerNotDocumented]
		public async Task<ActionResult<EnumResponse<ReaderSpecialActionCode>>> Get()
		{
			return new OkObjectResult(new EnumResponse<ReaderSpecialActionCode>());
		}

		/// <summary>
		/// Returns the time-span value taken from the system settings of the panel that owns the
		/// door's inside or outside reader. request.ReaderType chooses which of the two readers is
		/// used.
		/// </summary>
		[HttpGet("/api/Doors/{Id}/TimeSpan")]
		public async Task<ActionResult<GetDoorTimespanResponse>> Get([FromRoute] int id, [FromQuery] GetDoorTimespan request)
		{
			var db = await GetDb();
			var session = await GetAdminSession();
			// Translates the panel settings' TimespanIndex into the value sent to the client. The
			// keys run from 0 to 24 and the values do not follow key order: index 0 gives -1, 4
			// gives 3, 5 gives 29 and 6 gives 4. An index outside 0 to 24 makes the lookup below
			// throw KeyNotFoundException.
			var zoneToTimespanMap = new Dictionary<int, int>() {
				{
					0,-1
				},{
					1,0
				},{
					2,1
				},{
					3,2
				},{
					4,3
				},{
					5,29
				},{
					6,4
				},{
					7,5
				},{
					8,6
				},{
					9,7
				},{
					10,8
				},{
					11,9
				},{
					12,10
				},{
					13,11
				},{
					14,12
				},{
					15,13
				},{
					16,14
				},{
					17,21
				},{
					18,22
				},{
					19,23
				},{
					20,24
				},{
					21,25
				},{
					22,26
				},{
					23,27
				},{
					24,28
				}
			};

			// The reader stays null when ReaderType is neither the inside nor the outside code, so
			// such a request ends as not found.
			Reader? reader = null;
			if (request.ReaderType == TimespanReaderCode.InsideReader)
			{
				// The join maps the door to the reader row named by InsideReaderId. A door without
				// an inside reader produces no row, and SingleOrDefaultAsync throws if more than
				// one row matched.
				reader = await db.Doors
					.Where(x => x.Id == id)
					.Join(db.Readers, x => x.InsideReaderId, y => y.Id, (x, y) => y)
					.FilterSoftDeleted()
					.FilterReaderByPermission(session, Permissions.DoorModeConfigurationSection | Permissions.TimezoneSelectorSection)
					.SingleOrDefaultAsync()
					;
			}
			else if (request.ReaderType == TimespanReaderCode.OutsideReader)
			{
				// Mirrors the inside case but joins on OutsideReaderId.
				reader = await db.Doors
					.Where(x => x.Id == id)
					.Join(db.Readers, x => x.OutsideReaderId, y => y.Id, (x, y) => y)
					.FilterSoftDeleted()
					.AsQueryable()
					.FilterReaderByPermission(session, Permissions.DoorModeConfigurationSection | Permissions.TimezoneSelectorSection)
					.SingleOrDefaultAsync()
					;

			}
			// One not-found path covers several cases: a missing door, a missing or soft-deleted
			// reader, a reader removed by the permission filter, and an unrecognised ReaderType.
			if (reader == null) return ReturnNotFoundError<Door>("id", id);


			// Settings are looked up per panel. If several non-deleted rows exist for the reader's
			// parent panel, the first one returned is used.
			var settings = await db.SystemSettings.FilterSoftDeleted().Where(e => e.ParentPanelId == reader.ParentPanelId).FirstOrDefaultAsync();
			if (settings == null) return ReturnNotFoundError<IModelBase>("doorId", id);

			GetDoorTimespanResponse? response = new GetDoorTimespanResponse();
			// Worked example: a TimespanIndex of 17 is returned to the client as 21.
			response.Timespan = zoneToTimespanMap[settings.TimespanIndex];

			return response;
		}

		/// <summary>
		/// Returns a reduced door projection holding its state, id, name and parent panel. Read
		/// permissions are checked at site, panel and door level before the door is picked by id.
		/// </summary>
		[HttpGet("/api/Doors/{Id}/Status")]
		public async Task<IActionResult> QueryDoorStatus([FromRoute] int id, CancellationToken ct = default(CancellationToken))
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// The Select builds a new Door from only these columns, so the response holds the
			// projected fields and not a fully loaded entity.
			var result = await db.Sites
				.FilterSoftDeleted()
				.FilterSitesByPermission(session, Permissions.Read | 
					Permissions.DoorOperationsSection | 
					Permissions.DoorModeConfigurationSection | 
					Permissions.DevicesSection)
				.SelectMany(a => a.Panels)
				.FilterDevicesByPermission(session, Permissions.Read | Permissions.PanelFeaturesSection | Permissions.DevicesSection)
				.FilterSoftDeleted()
				.SelectMany(a => a.Doors)
				.FilterDoorByPermission(session, Permissions.Read |
					Permissions.DoorOperationsSection | 
					Permissions.DoorModeConfigurationSection | 
					Permissions.DevicesSection)
				.FilterSoftDeleted()
				.Where(x => x.Id == id)
				.Select(c => new Door
				{
					DoorState = c.ParentPanel.IsOffline ? 12 : c.DoorState,
					Id = c.Id,
					Name = c.Name,
					ParentPanel = c.ParentPanel,
					ParentPanelId = c.ParentPanelId,
				})
				.SingleOrDefaultAsync(cancellationToken: ct);

			// A door removed by any of the three permission filters gives the same 404 as a door
			// that does not exist.
			if (result == null) return new NotFoundObjectResult(id);
			return new OkObjectResult(result);
		}

		#region manage

		/// <summary>
		/// Creates an unmanaged door on a panel. The action is gated by the UnmanagedDoors feature
		/// flag, and the panel must pass site and device filters that include write and
		/// relay-control rights.
		/// </summary>
		[FeatureGate(VendorFeatureFlags.UnmanagedDoors)]
		[RequiresAccessToAnyPartition(Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.RelayControlSection)]
		[HttpPost("/api/UnmanagedDoor")]
		public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddUnmanagedDoor request)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			using (var trans = await db.Database.BeginTransactionAsync())
			{
				var panel = await db.Sites
					.FilterSoftDeleted()
					.FilterSitesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.RelayControlSection)
					.SelectMany(a => a.Panels)
					.FilterDevicesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.RelayControlSection)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.PanelId)
					.SingleOrDefaultAsync();
				// If the panel is missing or filtered out, the action returns here, before
				// anything is added.
				if (panel == null) return ReturnNotFoundError<HardwarePanel>("panelId", request.PanelId);

				// The door number is one more than the relay index, so relay index 0 becomes door
				// 1 and relay index 3 becomes door 4.
				var doorNumber = request.RelayIndex + 1;
				var door = UnmanagedDoor.Factory.Create(db, doorNumber, request.DigitalPointIndex);
				door.Name = request.Description;
				// Mode, PIN use and the card-plus-PIN flag are set to fixed values here; the
				// request cannot supply them for unmanaged doors.
				door.OperationalMode = OperationalMode.Standard;
				door.WhenToUsePINcode = WhenToUsePinCode.Never;
				door.AccessCardAndPINcode = false;


				// Adding the door to the panel's Doors collection links it to that panel. The
				// response reads door.Id only after SaveChangesAsync, so a key produced by the
				// database is in place.
				panel.Doors.Add(door);

				await db.SaveChangesAsync();
				await trans.CommitAsync();

				return new OkObjectResult(new GenericAddResponse(door.Id));
			}
		}

		/// <summary>
		/// Creates a monitored door, gated by the MonitoredDoors feature flag. The partition
		/// attribute names relay-control rights, while the panel query filters on the door-mode and
		/// door-operations sections, so the caller must pass both checks.
		/// </summary>
		[FeatureGate(VendorFeatureFlags.MonitoredDoors)]
		[RequiresAccessToAnyPartition(Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.RelayControlSection)]
		[HttpPost("/api/MonitoredDoor")]
		public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddMonitoredDoor request)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			using (var trans = await db.Database.BeginTransactionAsync())
			{
				var panel = await db.Sites
					.FilterSoftDeleted()
					.FilterSitesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection)
					.SelectMany(a => a.Panels)
					.FilterDevicesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.PanelId)
					.SingleOrDefaultAsync();
				if (panel == null) return ReturnNotFoundError<HardwarePanel>("panelId", request.PanelId);

				// Only the contact digital point index from the request goes to the factory; no
				// door number is derived in this action.
				var door = MonitoredDoor.Factory.Create(db, request.ContractDigitalPointIndex);
				door.Name = request.Description;
				door.OperationalMode = OperationalMode.Standard;
				door.WhenToUsePINcode = WhenToUsePinCode.Never;
				door.AccessCardAndPINcode = false;

				panel.Doors.Add(door);

				await db.SaveChangesAsync();
				await trans.CommitAsync();

				return new OkObjectResult(new GenericAddResponse(door.Id));
			}
		}

		/// <summary>
		/// Creates a standard door. Its mode, PIN use, card-plus-PIN flag, strike time and the two
		/// reader-override flags all come from the request.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.RelayControlSection)]
		[HttpPost("/api/Doors")]
		public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddDoor request)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			using (var trans = await db.Database.BeginTransactionAsync())
			{
				var panel = await db.Sites
					.FilterSoftDeleted()
					.FilterSitesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection)
					.SelectMany(a => a.Panels)
					.FilterDevicesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection)
					.FilterSoftDeleted()
					.Where(a => a.Id == request.PanelId)
					.SingleOrDefaultAsync();
				if (panel == null) return ReturnNotFoundError<HardwarePanel>("panelId", request.PanelId);

				var door = Door.Factory.Create(db);
				door.Name = request.Description;
				// The integer request values are cast straight to the enums, so any number is
				// stored even when it matches no named member.
				door.OperationalMode = (OperationalMode)request.OperationalMode;
				door.WhenToUsePINcode = (WhenToUsePinCode)request.WhenToUsePinCode;
				door.AccessCardAndPINcode = request.AccessCardAndPINCode;
				// The strike time is copied into UnlockStrikeTime without any conversion.
				door.UnlockStrikeTime = request.StrikeTimeInSecondsX10;

				door.OperationalModeReaderOverride = request.OperationalModeSectionOverride;
				door.WhenToUseReaderOverride = request.WhenToUsePinCodeReaderOverride;

				panel.Doors.Add(door);

				await db.SaveChangesAsync();
				await trans.CommitAsync();

				return new OkObjectResult(new GenericAddResponse(door.Id));
			}
		}

		/// <summary>
		/// Updates a door's settings. A request that changes only the description goes to a
		/// separate path and returns before the context, session or transaction is used here.
		/// </summary>
		[HttpPut("/api/Doors/{Id}")]
		public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
		{
			if (IsDescriptionChangeOnlyRequest(request))
			{
				return await UpdateDoorDescriptionOnly(id, request, DbTable.Doors);
			}

			var db = await GetDb();
			var session = await GetAdminSession();

			using (var trans = await db.Database.BeginTransactionAsync())
			{
				// Loads the door with its parent site entities, both readers with their monitoring
				// inputs, and its digital inputs. The override flags below are then set on these
				// tracked objects in place.
				var door = await db.Doors
					.IncludeParentSiteAndEntites()
					.FilterSoftDeleted()
					.FilterTargetByPermission(session, Permissions.Read | Permissions.Write |
						Permissions.DevicesSection |
						Permissions.DoorModeConfigurationSection | 
						Permissions.DoorOperationsSection |
						Permissions.IOSection)
					.Where(a => a.Id == id)
					.Include(a => a.InsideReader).ThenInclude(a => a!.MonitoringRawInputs)
					.Include(a => a.OutsideReader).ThenInclude(a => a!.MonitoringRawInputs)
					.Include(a => a.DigitalInputs)
					.SingleOrDefaultAsync();
				if (door == null) return ReturnNotFoundError<Door>("id", id);

				bool compatibilityCheckOnDoorModeNeeded = false;
				bool compatibilityCheckOnWhenPinNeeded = false;

				// A mode change counts only when the request carries a value that differs from the
				// stored mode. Sending the current mode again triggers neither the override
				// defaults nor the compatibility check.
				if (request.Data.OperationalMode.HasValue && request.Data.OperationalMode != (int)door.OperationalMode)
				{
					// default: reader override yes
					if (request.Data.OperationalModeSectionOverride == null)
					{
						// When no override value is sent, IsOutside picks a reader from
						// digitalInputIdentifier, and that reader's mode-section override is
						// switched on.
						if (door.IsOutside(request.Data.digitalInputIdentifier))
						{
							if (door.OutsideReader != null) door.OutsideReader.OperationalModeSectionOverride = true;
						}
						else
						{
							if (door.InsideReader != null) door.InsideReader.OperationalModeSectionOverride = true;
						}

						// Every digital input of the door gets the override flag, whichever input
						// identifier the request named.
						door.DigitalInputs.DoForEach(x => x.OperationalModeSectionOverride = true);
					}

					compatibilityCheckOnDoorModeNeeded = true;
				}

				if (request.Data.WhenToUsePinCode.HasValue && request.Data.WhenToUsePinCode != (int)door.WhenToUsePINcode)
				{
					// default: reader override yes
					if (request.Data.WhenToUsePinCodeReaderOverride == null)
					{
						// Same default as for the mode, applied to the when-to-use override of the
						// chosen reader and of all digital inputs.
						if (door.IsOutside(request.Data.digitalInputIdentifier))
						{
							if (door.OutsideReader != null) door.OutsideReader.WhenToUseReaderOverride = true;
						}
						else
						{
							if (door.InsideReader != null) door.InsideReader.WhenToUseReaderOverride = true;
						}

						door.DigitalInputs.DoForEach(x => x.WhenToUseReaderOverride = true);
					}

					compatibilityCheckOnWhenPinNeeded = true;
				}

				// Either kind of change reloads the parent panel with its non-deleted readers and
				// their non-deleted monitoring inputs, so the change set is built over the whole
				// panel.
				if(compatibilityCheckOnDoorModeNeeded || compatibilityCheckOnWhenPinNeeded)
				{
					var panels = await db.Sites
						.FilterSoftDeleted()
						.FilterSitesByPermission(session, Permissions.Read | Permissions.Write |
						Permissions.DevicesSection |
						Permissions.DoorModeConfigurationSection |
						Permissions.DoorOperationsSection |
						Permissions.IOSection | Permissions.PanelAccessFormatSection)
						.SelectMany(a => a.Panels)
						.FilterDevicesByPermission(session, Permissions.Read | 
							Permissions.DevicesSection | 
							Permissions.PanelFeaturesSection | 
							Permissions.IOSection | 
							Permissions.PanelAccessFormatSection)
						.FilterSoftDeleted()
						.Include(x => x.Readers.Where(x => !x.DeleteMark))
						.ThenInclude(a => a.MonitoringRawInputs.Where(x => !x.DeleteMark))
						.Where(a => a.Id == door.ParentPanelId)
						.ToListAsync()
						;

					// Any count other than exactly one panel, including a panel removed by the
					// permission filters, gives not found. The whole request object is passed as
					// the error's value.
					if (panels == null || panels.Count != 1)
					{
						return ReturnNotFoundError<HardwarePanel>("parentPanel", request);
					}

					if(compatibilityCheckOnDoorModeNeeded)
					{
						try
						{
							// The mode column and its override column are passed as
							// skipProperties. Each returned entry becomes a dictionary item keyed
							// by its key plus its column description, with the error text as the
							// value. The request then fails with 400 before any request value is
							// copied to the door.
							var accumulatedErrorMessages = PanelChanges.CreateAndApplyChangeSet(
								panel: panels.Single(),
								skipProperties: new string?[] { 
									DbColumn.Doors.OPERATIONALMODE, 
									DbColumn.Doors.OPERATIONALMODEREADEROVERRIDE 
								});
							if (accumulatedErrorMessages.Count > 0)
							{
								var errorMessages = accumulatedErrorMessages
									.ToDictionary<KeyValuePair<string, NCEColumn<Door>>, string, string?>(
									k => k.Key + " " + k.Value.Description, v => v.Value.Error);

								return BadRequest(new ErrorResponse(
									$"Door type is incompatible with one or several other options or settings. Please see the compatibility matrix at the <a target='_top' href='{Globals.HydraConsoleUIBaseURL}/Public/Help/Modal/HardwareCompatibilityMatrix' class='_blank'>NetBox Help Portal</a>. Door type IS NOT changed until all other affected databse records are changed first.",
									new { errorMessages })
								);
							}
						}
						catch
						{
							// Any exception from building the change set becomes a generic 500,
							// and the transaction is disposed without a commit.
							return ReturnInternalServerError();
						}
					}

					if(compatibilityCheckOnWhenPinNeeded)
					{
						try
						{
							// Same check for the PIN change, skipping the when-to-use columns. It
							// returns the same message text as the door-type check.
							var accumulatedErrorMessages = PanelChanges.CreateAndApplyChangeSet(
								panel: panels.Single(),
								skipProperties: new string?[] {
									DbColumn.Doors.WHENTOUSEPINCODE,
									DbColumn.Doors.WHENTOUSEREADEROVERRIDE
								});
							if (accumulatedErrorMessages.Count > 0)
							{
								var errorMessages = accumulatedErrorMessages
									.ToDictionary<KeyValuePair<string, NCEColumn<Door>>, string, string?>(
									k => k.Key + " " + k.Value.Description, v => v.Value.Error);

								return BadRequest(new ErrorResponse(
									$"Door type is incompatible with one or several other options or settings. Please see the compatibility matrix at the <a target='_top' href='{Globals.HydraConsoleUIBaseURL}/Public/Help/Modal/HardwareCompatibilityMatrix' class='_blank'>NetBox Help Portal</a>. Door type IS NOT changed until all other affected databse records are changed first.",
									new { errorMessages })
								);
							}
						}
						catch
						{
							return ReturnInternalServerError();
						}
					}

				}


				// TrySet reports whether the name was applied. Digital input options are only
				// looked at when the name changed in the same request and an input identifier is
				// given.
				bool changedName = request.TrySet(v => v.Name, v => door.Name = v);

				if (changedName)
				{
					if (request.Data.digitalInputOptions != null)
					{
						var inputNumber = request.Data.digitalInputIdentifier;
						if (inputNumber.HasValue)
						{
							// The input is matched by InputOutputNumber among the door's digital
							// inputs, and the first match is used. A missing input aborts the
							// whole update with not found, before anything is saved.
							var digitalInput = door.DigitalInputs
								.Where(a => a.InputOutputNumber == inputNumber)
								.FirstOrDefault();

							if (digitalInput == null) return ReturnNotFoundError("digitalIdentifier", inputNumber);
							digitalInput.DigitalInputOptions = request.Data.digitalInputOptions.Value;
						}
					}
				}

				var storedOperationalMode = door.OperationalMode;
				var storedWhenToUsePINcode = door.WhenToUsePINcode;
				// With skipNulls set, fields missing from the request leave the stored door values
				// as they are.
				request.TrySet(v => v.OperationalMode, v => door.OperationalMode = (OperationalMode)v, skipNulls: true);
				request.TrySet(v => v.WhenToUsePinCode, v => door.WhenToUsePINcode = (WhenToUsePinCode)v, skipNulls: true);
				request.TrySet(v => v.AccessCardAndPINCode, v => door.AccessCardAndPINcode = v, skipNulls: true);
				request.TrySet(v => v.StrikeTimeInSecondsX10, v => door.UnlockStrikeTime = v, skipNulls: true);

				// This compares the request with the mode stored before the values above were
				// copied, so the reader override is copied only when the mode was not set in this
				// request, or was set to a value that differs from the stored one.
				if (request.Data.OperationalMode != (int)storedOperationalMode)
				{
					// When the door-level override is set from the request, the same value is
					// copied to the inside or outside reader chosen from digitalInputIdentifier.
					if (request.TrySet(v => v.OperationalModeSectionOverride, v => door.OperationalModeReaderOverride = v))
					{
						if (door.IsOutside(request.Data.digitalInputIdentifier))
						{
							if (door.OutsideReader != null) door.OutsideReader.OperationalModeSectionOverride = door.OperationalModeReaderOverride;
						}
						else
						{
							if (door.InsideReader != null) door.InsideReader.OperationalModeSectionOverride = door.OperationalModeReaderOverride;
						}
					}
				}


				// Same handling for the when-to-use override, compared against the PIN mode
				// captured before the copy.
				if (request.Data.WhenToUsePinCode != (int)storedWhenToUsePINcode)
				{
					if (request.TrySet(v => v.WhenToUsePinCodeReaderOverride, v => door.WhenToUseReaderOverride = v))
					{
						if (door.IsOutside(request.Data.digitalInputIdentifier))
						{
							if (door.OutsideReader != null) door.OutsideReader.WhenToUseReaderOverride = door.WhenToUseReaderOverride;
						}
						else
						{
							if (door.InsideReader != null) door.InsideReader.WhenToUseReaderOverride = door.WhenToUseReaderOverride;
						}
					}
				}


				db.ApplyCurrentValues(door.GetType(), door);
				// The activity entry is created on the same context before the save and the
				// commit.
				_adminActivityFactory.Update(db, door, request);

				await db.SaveChangesAsync();
				await trans.CommitAsync();

				return new OkObjectResult(new GenericUpdateResponse());
			}
		}

		/// <summary>
		/// Serves both reader routes. Whether the inside or the outside reader is edited is decided
		/// by which segment the request path contains. Each branch may run a panel compatibility
		/// check before it opens its own transaction.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection)]
		[HttpPut("/api/Doors/{Id}/InsideReader")]
		[HttpPut("/api/Doors/{Id}/OutsideReader")]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorsReader([FromRoute] int id, [FromBody] GenericUpdateRequest request)
		{
			if (IsDescriptionChangeOnlyRequest(request))
			{
				return await UpdateReaderDescriptionOnly(id, request, DbTable.Readers);
			}

			var db = await GetDb();
			var session = await GetAdminSession();

			// The door and both readers are loaded outside any transaction. Only the writes below
			// run inside one.
			var door = await db.Doors
				.IncludeParentSiteAndEntites()
				.FilterSoftDeleted()
				.FilterTargetByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection)
				.Where(a => a.Id == id)
				.Include(a => a.InsideReader).ThenInclude(a => a!.MonitoringRawInputs)
				.Include(a => a.OutsideReader).ThenInclude(a => a!.MonitoringRawInputs)
				.Include(a => a.DigitalInputs)
				.SingleOrDefaultAsync();
			if (door == null) return ReturnNotFoundError<Door>("id", id);

			if (HttpContext.Request.Path.ToString().Contains("InsideReader"))
			{
				// A door without an inside reader is reported as the door not being found.
				if (door.InsideReader == null) return ReturnNotFoundError<Door>("id", id);

				// Only requests that HasCompatibilityChanges flags lead to a panel reload, here
				// with non-deleted readers and relays together with their reader activation.
				if (door.InsideReader.HasCompatibilityChanges(request))
				{
					var panels = await db.Sites.FilterSoftDeleted()
						.FilterSitesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection)
						.SelectMany(a => a.Panels)
						.FilterDevicesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection)
						.FilterSoftDeleted()
						.Include(x => x.Readers.Where(x => !x.DeleteMark))
						.Include(x => x.Relays.Where(x => !x.DeleteMark))
						.ThenInclude(x => x.ReaderActivation)
						.Where(a => a.Id == door.ParentPanelId)
						.ToListAsync();

					if (panels == null || panels.Count != 1)
					{
						return ReturnNotFoundError<HardwarePanel>("parentPanel", id);
					}

					// No properties are skipped here, unlike the checks in the door update.
					var accumulatedErrorMessages = PanelChanges.CreateAndApplyChangeSet(panels.Single());

					if (accumulatedErrorMessages.Count > 0)
					{
						var errorMessages = accumulatedErrorMessages
							.ToDictionary<KeyValuePair<string, NCEColumn<Reader>>, string, string?>(
							k => k.Key + " " + k.Value.Description, v => v.Value.Error);

						// The 400 is returned before the transaction opens, so nothing has been
						// changed on the door or the reader.
						return BadRequest(new ErrorResponse(
							"One of the other reader input options disallows this change. Please see the configuration matrix of HID VertX controllers in time 'Resources' -> 'Ncompass panel to head-end compatibility matrix'",
							new { errorMessages })
						);
					}
				}
				
				// once we have data, start the upragde
				using (var trans = await db.Database.BeginTransactionAsync())
				{
					// The name is set on the inside reader. Digital input options are applied only
					// when the name changed, and the input is found with SingleOrDefault among the
					// reader's monitoring inputs, so two inputs with the same number make it
					// throw.
					bool changedName = request.TrySet(v => v.Name, v => door.InsideReader.Name = v);

					if (changedName)
					{
						if (request.Data.digitalInputOptions != null)
						{
							var inputNumber = request.Data.digitalInputIdentifier;
							if (inputNumber.HasValue)
							{
								var digitalInput = door.InsideReader.MonitoringRawInputs
									.Where(a => a.InputOutputNumber == inputNumber)
									.SingleOrDefault();

								if (digitalInput == null) return ReturnNotFoundError("digitalIdentifier", inputNumber);
								digitalInput.DigitalInputOptions = request.Data.digitalInputOptions.Value;
							}
						}
					}

					// The door-level override flags are set from the request first, and they then
					// gate which reader fields are copied. Sending false skips that group of
					// fields; leaving the flag out falls back to the stored door flag.
					request.TrySet(v => v.OperationalModeSectionOverride, v => door.OperationalModeReaderOverride = v, skipNulls: true);
					request.TrySet(v => v.WhenToUseReaderOverride, v => door.WhenToUseReaderOverride = v, skipNulls: true);

					// With the operational-mode override on, the mode-related reader fields are
					// copied; any field missing from the request is left unchanged.
					if (door.OperationalModeReaderOverride == true)
					{
						request.TrySet(v => v.OperationalModeSectionOverride, v => door.InsideReader.OperationalModeSectionOverride = v, skipNulls: true);
						request.TrySet(v => v.TailgatingOrForceReporting, v => door.InsideReader.TailgatingOrForceReporting = v, skipNulls: true);
						request.TrySet(v => v.TailgatingOrForceReportInSecondsX10, v => door.InsideReader.TailgatingOrForceReportInSecondsX10 = v, skipNulls: true);
						request.TrySet(v => v.UnlockXTimezone, v => door.InsideReader.UnlockXTimezone = v, skipNulls: true);
						request.TrySet(v => v.LockXOrDeny, v => door.InsideReader.LockXOrDeny = v, skipNulls: true);
						request.TrySet(v => v.InsteadOfOpeningTimezoneUse, v => door.InsideReader.InsteadOfOpeningTimezoneUse = v, skipNulls: true);
						request.TrySet(v => v.AllowedTimezoneX_LockxOutsideXTz, v => door.InsideReader.AllowedTimezoneX_LockxOutsideXTz = v, skipNulls: true);
						request.TrySet(v => v.DeniedNoActionOrDisarm, v => door.InsideReader.DeniedNoActionOrDisarm = v, skipNulls: true);
					}

					// With the when-to-use override on, the PIN mode, card-plus-PIN flag and
					// strike time are copied to the reader.
					if (door.WhenToUseReaderOverride == true)
					{
						request.TrySet(v => v.WhenToUseReaderOverride, v => door.InsideReader.WhenToUseReaderOverride = v, skipNulls: true);
						request.TrySet(v => v.WhenToUsePinCode, v => door.InsideReader.WhenToUsePinCode = (WhenToUsePinCode)v, skipNulls: true);
						request.TrySet(v => v.AccessCardAndPINCode, v => door.InsideReader.AccessCardAndPINCode = v, skipNulls: true);
						request.TrySet(v => v.StrikeTimeInSecondsX10, v => door.InsideReader.StrikeTimeInSecondsX10 = v, skipNulls: true);
					}

					// The activity entry is created for the door, not for the reader that was
					// changed.
					db.ApplyCurrentValues(door.InsideReader.GetType(), door.InsideReader);
					_adminActivityFactory.Update(db, door, request);

					await db.SaveChangesAsync();
					await trans.CommitAsync();

					return new OkObjectResult(new GenericUpdateResponse());
				}
			}
			else if (HttpContext.Request.Path.ToString().Contains("OutsideReader"))
			{
				// The outside branch mirrors the inside branch step by step, working on
				// OutsideReader.
				if (door.OutsideReader == null) return ReturnNotFoundError<Door>("id", id);

				if (door.OutsideReader.HasCompatibilityChanges(request))
				{
					var panels = await db.Sites.FilterSoftDeleted()
						.FilterSitesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection)
						.SelectMany(a => a.Panels)
						.FilterDevicesByPermission(session, Permissions.Read | Permissions.Write | Permissions.DevicesSection)
						.FilterSoftDeleted()
						.Include(x => x.Readers.Where(x => !x.DeleteMark))
						.Include(x => x.Relays.Where(x => !x.DeleteMark))
						.ThenInclude(x => x.ReaderActivation)
						.Where(a => a.Id == door.ParentPanelId)
						.ToListAsync();

					if (panels == null || panels.Count != 1)
					{
						return ReturnNotFoundError<HardwarePanel>("parentPanel", id);
					}

					var accumulatedErrorMessages = PanelChanges.CreateAndApplyChangeSet(panels.Single());

					if (accumulatedErrorMessages.Count > 0)
					{
						var errorMessages = accumulatedErrorMessages
							.ToDictionary<KeyValuePair<string, NCEColumn<Reader>>, string, string?>(
							k => k.Key + " " + k.Value.Description, v => v.Value.Error);

						return BadRequest(new ErrorResponse(
							"One of the other reader input options disallows this change. Please see the configuration matrix of HID VertX controllers in time 'Resources' -> 'Ncompass panel to head-end compatibility matrix'",
							new { errorMessages })
						);
					}
				}

				// once we have data, start the upragde
				using (var trans = await db.Database.BeginTransactionAsync())
				{
					bool changedName = request.TrySet(v => v.Name, v => door.OutsideReader.Name = v);

					if (changedName)
					{
						if (request.Data.digitalInputOptions != null)
						{
							var inputNumber = request.Data.digitalInputIdentifier;
							if (inputNumber.HasValue)
							{
								// SingleOrDefault is used here too, so two monitoring inputs with
								// the same number make it throw.
								var digitalInput = door.OutsideReader.MonitoringRawInputs
									.Where(a => a.InputOutputNumber == inputNumber)
									.SingleOrDefault();

								if (digitalInput == null) return ReturnNotFoundError("digitalIdentifier", inputNumber);
								digitalInput.DigitalInputOptions = request.Data.digitalInputOptions.Value;
							}
						}
					}

					// The same gating as in the inside branch: the door-level flags decide which
					// outside-reader fields are copied.
					request.TrySet(v => v.OperationalModeSectionOverride, v => door.OperationalModeReaderOverride = v, skipNulls: true);
					request.TrySet(v => v.WhenToUseReaderOverride, v => door.WhenToUseReaderOverride = v, skipNulls: true);

					if (door.OperationalModeReaderOverride == true)
					{
						request.TrySet(v => v.OperationalModeSectionOverride, v => door.OutsideReader.OperationalModeSectionOverride = v, skipNulls: true);
						request.TrySet(v => v.TailgatingOrForceReporting, v => door.OutsideReader.TailgatingOrForceReporting = v, skipNulls: true);
						request.TrySet(v => v.TailgatingOrForceReportInSecondsX10, v => door.OutsideReader.TailgatingOrForceReportInSecondsX10 = v, skipNulls: true);
						request.TrySet(v => v.UnlockXTimezone, v => door.OutsideReader.UnlockXTimezone = v, skipNulls: true);
						request.TrySet(v => v.LockXOrDeny, v => door.OutsideReader.LockXOrDeny = v, skipNulls: true);
						request.TrySet(v => v.InsteadOfOpeningTimezoneUse, v => door.OutsideReader.InsteadOfOpeningTimezoneUse = v, skipNulls: true);
						request.TrySet(v => v.AllowedTimezoneX_LockxOutsideXTz, v => door.OutsideReader.AllowedTimezoneX_LockxOutsideXTz = v, skipNulls: true);
						request.TrySet(v => v.DeniedNoActionOrDisarm, v => door.OutsideReader.DeniedNoActionOrDisarm = v, skipNulls: true);
					}

					if (door.WhenToUseReaderOverride == true)
					{
						request.TrySet(v => v.WhenToUseReaderOverride, v => door.OutsideReader.WhenToUseReaderOverride = v, skipNulls: true);
						request.TrySet(v => v.WhenToUsePinCode, v => door.OutsideReader.WhenToUsePinCode = (WhenToUsePinCode)v, skipNulls: true);
						request.TrySet(v => v.AccessCardAndPINCode, v => door.OutsideReader.AccessCardAndPINCode = v, skipNulls: true);
						request.TrySet(v => v.StrikeTimeInSecondsX10, v => door.OutsideReader.StrikeTimeInSecondsX10 = v, skipNulls: true);
					}

					db.ApplyCurrentValues(door.OutsideReader.GetType(), door.OutsideReader);
					_adminActivityFactory.Update(db, door, request);

					await db.SaveChangesAsync();
					await trans.CommitAsync();

					return new OkObjectResult(new GenericUpdateResponse());
				}
			}
			else
			{
				// Reached when the path contains neither reader segment.
				return UnprocessableEntity(new ErrorResponse($"{HttpContext.Request.Path} not supported"));
			}
		}

		/// <summary>
		/// Soft-deletes a door. It also removes the door's map objects and camera associations, and
		/// for plain Door rows its one-time-run time zones, and it soft-deletes the door's readers.
		/// All tracked changes are written by one SaveChangesAsync at the end.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection | Permissions.DoorOperationsSection)]
		[HttpDelete("/api/Doors/{Id}")]
		public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.Sites
				.FilterSoftDeleted()
				.SelectMany(a => a.Panels)
				.FilterSoftDeleted()
				.SelectMany(a => a.Doors)
				.FilterSoftDeleted()
				.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Read | Permissions.Write |
					Permissions.DevicesSection |
					Permissions.DoorModeConfigurationSection |
					Permissions.DoorOperationsSection)
				.Where(a => a.Id == id)
				.Include(x => x.Associations)
				.FirstOrDefaultAsync();
			// A door removed by the permission filter gives the same 404 as one that does not
			// exist.
			if (result == null) return new NotFoundObjectResult(id);

			result.DoSoftDelete();

			// Map objects are removed through the context's database connection, not the change
			// tracker, and this runs before SaveChangesAsync.
			await _databaseOperations.DeleteMapObjectsByDoor(db.Database.GetDbConnection(), result.Id);

			// The associations are copied to a list first, so the loop does not walk the
			// navigation collection while entries are being removed.
			var associations = result.Associations.ToList();
			foreach (var assocaition in associations)
			{
				db.CameraAssociations.Remove(assocaition);
			}


			// delete the OneTimeRunTimeZones, Readers too
			if (result is ProtectorNet.Db.Door)
			{
				// Only plain Door rows carry reader ids and one-time-run time zones; other door
				// kinds skip this block.
				ProtectorNet.Db.Door doorResult = (ProtectorNet.Db.Door)result;
				// The one-time-run time zones are hard-removed, unlike the door and its readers,
				// which are only soft-deleted.
				var otrs = db.DoorOneTimeRunTimeZones.Where(a => a.DoorId == result.Id).ToList();
				foreach (var otr in otrs)
				{
					db.DoorOneTimeRunTimeZones.Remove(otr);
				}

				if (doorResult.InsideReaderId.HasValue)
				{
					// First throws if the reader id points to no row. This lookup does not filter
					// out soft-deleted readers.
					var insideReader = db.Readers.Where(a => a.Id == doorResult.InsideReaderId).First();
					insideReader.DoSoftDelete();
				}

				if (doorResult.OutsideReaderId.HasValue)
				{
					var outsideReader = db.Readers.Where(a => a.Id == doorResult.OutsideReaderId).First();
					outsideReader.DoSoftDelete();
				}
			}



			// The delete activity entry is created before the save, using the same context.
			_adminActivityFactory.Create(db, result, ActivityType.DeleteDoor);

			await db.SaveChangesAsync();

			return new OkObjectResult(new GenericDeleteResponse());
		}


		/// <summary>
		/// Detaches a reader from a door without removing the reader row. The reader's
		/// DigitalInputOptions is set to NotUsedAndDisabled and an update activity is recorded, all
		/// inside one transaction.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Read | Permissions.Write | Permissions.DevicesSection | Permissions.DoorModeConfigurationSection)]
		[HttpDelete("/api/Doors/{Id}/InsideReader")]
		[HttpDelete("/api/Doors/{Id}/OutsideReader")]
		public async Task<ActionResult<GenericDeleteResponse>> DeleteReaderFromDoor([FromRoute] int id)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			using (var trans = await db.Database.BeginTransactionAsync())
			{
				// This query serves as the existence and permission check for the door; the reader
				// ids are read again below.
				var result = await db.DoorBase
					.FilterSoftDeleted()
					.IncludeParentSiteAndEntites()
					.FilterTargetByPermission(session, Permissions.Read | Permissions.Write |
						Permissions.DevicesSection |
						Permissions.DoorModeConfigurationSection |
						Permissions.DoorOperationsSection)
					.Where(a => a.Id == id)
					.Include(x => x.Associations)
					.FirstOrDefaultAsync();
				if (result == null) return ReturnNotFoundError<Door>("doorId", id);

				// toggle the Reader IsUsed to false...
				if (HttpContext.Request.Path.ToString().Contains("InsideReader", StringComparison.OrdinalIgnoreCase)) 
				{
					// The path check in this action ignores case. The reader ids are read without
					// tracking, because only their values are needed.
					var doorReaders = db.Doors
						.AsNoTracking()
						.FilterSoftDeleted()
						.Where(a => a.Id == id)
						.Select(a => new { a.InsideReaderId, a.OutsideReaderId })
						.FirstOrDefault()
						;

					// Each branch answers 422 unless the door has both an inside and an outside
					// reader set.
					if (doorReaders == null) {
						return NotFound(new ErrorResponse { Success = false, Code = ErrorCode.NOT_FOUND }); 
					} else if (doorReaders.InsideReaderId == null){
						return UnprocessableEntity(new ErrorResponse { Success = false, Code = ErrorCode.UNPROCESSABLE_ENTITY });
					}
					else if (doorReaders.OutsideReaderId == null)
					{
						return UnprocessableEntity(new ErrorResponse { Success = false, Code = ErrorCode.UNPROCESSABLE_ENTITY });
					}

					var reader = await db.Readers
						.Where(a => a.Id == doorReaders.InsideReaderId)
						.FirstOrDefaultAsync();

					if (reader == null) {
						return NotFound(new ErrorResponse { Success = false, Code = ErrorCode.NOT_FOUND });
						
					}

					// Only the reader's input option changes; the door keeps its reference to the
					// reader.
					reader.DigitalInputOptions = DigitalIOMonitoringOption.NotUsedAndDisabled;
					_adminActivityFactory.Create(db, reader, ActivityType.Updated);
					await db.SaveChangesAsync();
				}
				else
				{
					// This query already requires an outside reader id, so a door without one
					// gives 404 here rather than the 422 that the inside branch returns.
					var doorReaders = db.Doors
						.AsNoTracking()
						.FilterSoftDeleted()
						.Where(a => a.Id == id && a.OutsideReaderId != null)
						.Select(a => new { a.InsideReaderId, a.OutsideReaderId })
						.FirstOrDefault();

					if (doorReaders == null)
					{
						return NotFound(new ErrorResponse { Success = false, Code = ErrorCode.NOT_FOUND });
					}
					else if (doorReaders.InsideReaderId == null)
					{
						return UnprocessableEntity(new ErrorResponse { Success = false, Code = ErrorCode.UNPROCESSABLE_ENTITY });
					}
					else if (doorReaders.OutsideReaderId == null)
					{
						return UnprocessableEntity(new ErrorResponse { Success = false, Code = ErrorCode.UNPROCESSABLE_ENTITY });
					}


					var reader = await db.Readers
						.Where(a => a.Id == doorReaders.OutsideReaderId)
						.FirstOrDefaultAsync();

					if (reader == null)
					{
						return NotFound(new ErrorResponse { Success = false, Code = ErrorCode.NOT_FOUND });
						
					}

					reader.DigitalInputOptions = DigitalIOMonitoringOption.NotUsedAndDisabled;
					_adminActivityFactory.Create(db, reader, ActivityType.Updated);
					await db.SaveChangesAsync();
				}

				// The commit follows the SaveChangesAsync of whichever branch ran.
				await trans.CommitAsync();

				return new OkObjectResult(new GenericDeleteResponse());
			}
		}

		#endregion
	}
}
