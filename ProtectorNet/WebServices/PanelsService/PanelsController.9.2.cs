/*
 * Two endpoints of the panels controller that read panel configuration and return it as 200
 * results. Both get the database context and the admin session first, then load the panel scoped
 * to the session's permissions and customer. The first lists a panel's inputs that have the
 * required usage value and are not yet used by a live monitored door. The second builds
 * door-connection details for a panel: it validates the panel and, for Modify or Delete, the door.
 * It then collects taken buttons and inputs, maps them to attribute names to exclude, resolves the
 * door's linked records and lists the door ids still free.
 */
using ProtectorNet.Auth.Abstract.Models;
using ProtectorNet.CacheTools.Common;
using ProtectorNet.Controllers.Common.Abstract;
using ProtectorNet.Controllers.Common.Abstract.ComplexOperationResult;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Lang;
using ProtectorNet.Db;
using ProtectorNet.Email.Models;
using ProtectorNet.FnResults;
using ProtectorNet.Health.Models;
using ProtectorNet.Lang;
using LinqKit;
using ProtectorNet.Licensing.Models;
using ProtectorNet.Licensing.Models.Doc;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.LogiX.Models;
using ProtectorNet.LogiX.Models.Panels;
using ProtectorNet.Messages.Settings;
using ProtectorNet.MessageTemplateDefaults.Gen1;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NotificationsCentral.Abstract.StandardImp;
using ProtectorNet.PanelChangeTracker.Common;
using ProtectorNet.PanelTaskCompiler;
using ProtectorNet.Databases.SqlServer;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using MessageTemplateBindingService;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Controllers.Gen1.Abstract.Panels;
using ProtectorNet.Controllers.Gen1.Panels;
using ProtectorNet.Password;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelsService
{
	public partial class PanelsController : SydeRo
	{
		/// <summary>
		/// Returns the unused inputs wrapped in a response, or a validation error when no matching
		/// panel is found; an empty list is still a 200 result.
		/// </summary>
		public async Task<ActionResult<GetAvailableMonitoredDoorInputsResponse>> GetAvailableMonitoredDoorInputs(
			int panelId,
			GetAvailableMonitoredDoorInputs request
		)
		{
			// One of these two constants becomes the InputUsageVal filter applied to the inputs
			// below.
			const int ioAccessory2433 = 253;
			const int logix2 = 2;

			MainDatabaseContext db = await GetDb();
			HCCustomSession pas = await GetAdminSession();

			// The permission and customer filters run before the id match, so a panel that exists
			// but is outside the session's Modify rights or customer yields null exactly like a
			// missing one.
			HardwarePanel panel = await db.Panels.Where(t => t is IOPanel)
				.FilterActorByPermission(pas, Permissions.Modify)
				.BindCustomer(pas.CustomerId)
				.FirstOrDefaultAsync(a => a.Id == panelId);

			if (panel == null)
			{
				return await ReturnValidationError(request, new[]
				{
					new System.ComponentModel.DataAnnotations.ValidationResult("No Panel Found")
				});
			}

			// Picks the usage value that inputs must carry to be offered: ioAccessory2433 when the
			// check on the panel is true, otherwise logix2.
			int inputUsageVal = PanelModelHelpers.PRS<HardwarePanel>(PanelModelHelpers.Is<HardwarePanel>(panel))
				? ioAccessory2433
				: logix2;

			// Collects the input ids of monitored doors on this panel that are not soft-deleted;
			// the list is passed into the next query so those inputs are excluded.
			List<int?> usedInputs = await db.MonitoredDoors
				.FilterSoftDeleted()
				.Where(a => a.ParentPanelId == panelId)
				.Select(a => a.InputId)
				.ToListAsync();

			// Starts again from every permitted IO panel of the customer and narrows to this panel
			// through ParentPanelId. Example: inputs 5, 6 and 7 carry the chosen usage and a
			// monitored door uses 6, so the results hold 5 and 7.
			List<PanelInputConfiguration> inputs = (await db.Panels
				.Where(t => t is IOPanel)
				.FilterActorByPermission(pas, Permissions.Modify)
				.BindCustomer(pas.CustomerId)
				.SelectMany(a => a.InputConfigurationItems)
				.Where(a =>
					a.InputUsageVal == inputUsageVal
						&& !usedInputs.Contains(a.Id)
						&& (a.ParentPanelId == panelId)
				)
				.ToListAsync());

			var results = new List<AvailableMonitoredDoorContacts>();
			foreach (var item in inputs)
			{
				results.Add(new AvailableMonitoredDoorContacts()
				{
					InputId = item.Id,
					InputName = item.Name,
					PanelId = item.ParentPanelId,
					PanelName = item.ParentPanel.Name
				});
			}

			var retValue = new GetAvailableMonitoredDoorInputsResponse()
			{
				Results = results
			};

			return new OkObjectResult(retValue);
		}

		/// <summary>
		/// The permission argument selects the mode: Modify and Delete describe an existing door
		/// given by doorId, while View or null describe a new door slot. Failures are thrown as
		/// ApplicationException rather than returned as validation results.
		/// </summary>
		public async Task<ActionResult<GetDoorConnectionInfoResponse>> GetDoorConnectionInfo(
			int panelId, Permissions? permission, int? doorId
		)
		{
			MainDatabaseContext db = await GetDb();
			HCCustomSession pas = await GetAdminSession();
			string[] adminPerms = new string[]
			{
				Permissions.View.ToString(),
				Permissions.Modify.ToString(),
				Permissions.Delete.ToString(),
			};

			HardwarePanel panel = await AccessControlLegacyConfigurationsController.GetInitializedLogiXPanel(db, pas, panelId);

			if (panel == null)
			{
				throw new ApplicationException("Panel not found");
			}

			IPanelModel panelModel = await panel.GetPanelModel();

			if (panelModel == null)
			{
				throw new ApplicationException("Panel not found");
			}

			List<int> takenHwButton = null;
			List<int> takenHwInput = null;
			List<int> takenDoorInput = null;
			DoorBase door = null;

			// For Modify or Delete the door must exist and belong to panelId; a door on another
			// panel throws the same error as a missing one.
			if (permission == Permissions.Modify || permission == Permissions.Delete)
			{
				if (!doorId.HasValue)
				{
					throw new ApplicationException("Database Integrity Issue: record id is undefined");
				}
				door = await db.Doors.FindDoorAsync(doorId.Value);

				if (door == null || door.IoPanelId != panelId)
				{
					throw new ApplicationException("Database Integrity Issue: record not found");
				}
			}

			// A Shared connection allows four doors and any other connection type allows one.
			LS2000PanelSettings settings = new LS2000PanelSettings(panel.SettingsConfiguration);
			PanelConnectionType panelConnectionType = settings.PanelConnectionType;
			string connectionString = settings.ConnectionString;
			string sharedPortConnectionFeature = settings.SharedPortConnectionFeature;
			int maxDoors = settings.PanelConnectionType == PanelConnectionType.Shared
				? 4
				: 1;

			// The taken lists are only filled for non-Shared connections. For Shared they stay
			// null, so the null-conditional checks below add no exclusions and no capacity check
			// runs.
			if (panelConnectionType != PanelConnectionType.Shared)
			{
				HWQuadAndHWInButtonConfigurationVerification taken = await db.Doors.IndicateTakenButtonsAndInputsAsync(
					e => e.IoPanelId == panelId);

				takenHwButton = taken.TakenButtonsAndInputs.TakenHwButton;
				takenHwInput = taken.TakenButtonsAndInputs.TakenHwInput;
				takenDoorInput = taken.TakenButtonsAndInputs.TakenDoorInput;

				// Example: on a non-Shared panel maxDoors is 1, so a View request on a panel with
				// one masked door configured throws.
				int configuredDoors = taken.MaskedButtonsAndInputsCount;

				// View falls through to this capacity check together with a request that has no
				// permission, so both fail once the panel already has maxDoors doors configured;
				// Delete skips the check.
				if (permission != Permissions.Modify)
				{
					if (permission != Permissions.Delete && configuredDoors >= maxDoors)
					{
						throw new ApplicationException($"{panel.Name} is already configured for a Maximum of {maxDoors} Doors");
					}
				}
				else
				{
					await Task.Delay(1);
					// Within this branch the connection is not Shared, so maxDoors is 1 and the
					// loop only asks for mask value 1 << 0 = 1.
					for (int i = 0; i < maxDoors; i++)
					{
						MaskValues? cursor = (MaskValues?)(1 << i);

						// For each cached connection point of the door, its JSON payload is
						// deserialized by entity type. The payload's Id joins the taken button or
						// input list, and the record's InputId joins takenDoorInput; an unknown
						// entity type throws.
						ProtectorCacheTimestampedValue cachedRecord = door?.GetAndTimestampCacheRecord(cursor);

						if (cachedRecord != default)
						{
							if (cachedRecord.EntityType == AccessControlPanelIOComponentTypes.HardButton)
							{
								HW4CacheConnectionPoint hwQuadAndHWInButtonRecord = JsonConvert.
									DeserializeObject<HW4CacheConnectionPoint>(cachedRecord.ConnectionPointAssocitedData);
								takenHwButton.Add(hwQuadAndHWInButtonRecord.Id);
							}
							else if (cachedRecord.EntityType == AccessControlPanelIOComponentTypes.InputConfiguration)
							{
								AccessControlInputCacheConnectionPoint inputRecord = JsonConvert
									.DeserializeObject<AccessControlInputCacheConnectionPoint>(cachedRecord.ConnectionPointAssocitedData);
								takenHwInput.Add(inputRecord.Id);
							}
							else
							{
								throw new ApplicationException("Error Processing Job");
							}
							takenDoorInput.Add(cachedRecord.InputId);
						}
					}
				}
			}
			// Each taken hardware button or input number from 1 to 4 adds the matching HardButtonN
			// or HWInputN name to the exclusion list. Example: buttons {2} and inputs {1, 4} give
			// HardButton2, HWInput1 and HWInput4. Numbers outside 1 to 4 are ignored.
			List<string> excludeComponentTypesAttributes = new List<string>();

			if (takenHwButton?.Contains(1) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HardButton1.ToString());
			}

			if (takenHwButton?.Contains(2) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HardButton2.ToString());
			}

			if (takenHwButton?.Contains(3) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HardButton3.ToString());
			}

			if (takenHwButton?.Contains(4) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HardButton4.ToString());
			}

			if (takenHwInput?.Contains(1) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HWInput1.ToString());
			}

			if (takenHwInput?.Contains(2) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HWInput2.ToString());
			}

			if (takenHwInput?.Contains(3) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HWInput3.ToString());
			}

			if (takenHwInput?.Contains(4) == true)
			{
				excludeComponentTypesAttributes.Add(AccessControlPanelIOComponentTypes.HWInput4.ToString());
			}

			var input1 = default(ProximityInput);
			var input2 = default(ProximityInput);
			var relayOutput = default(PanelOutputConfigItem);
			var door1 = default(DoorBase);
			var door2 = default(DoorBase);

			// Only a loaded door (Modify or Delete) has its two proximity inputs, lock drive
			// output and linked doors D1 and D2 looked up. Otherwise all stay default and map to
			// null in the response, or -1 for RelayOutput.
			if (door != default)
			{
				input1 = await db.ProximityInputs.FindProximityInputAsync(door.ProximityInputId);
				input2 = await db.ProximityInputs.FindProximityInputAsync(door.ProxCardInput2Id);
				relayOutput = await db.PanelOutputConfig.FindPanelOutputAsync(door.DoorLockDriveOutputId);
				door1 = await db.Doors.FindDoorAsync(door.D1Id);
				door2 = await db.Doors.FindDoorAsync(door.D2Id);
			}

			// Door ids listed in the settings that already have a non-soft-deleted assignment on
			// this panel are removed. Example: settings ids 1, 2, 3 with 2 assigned leave 1 and 3.
			List<int> doorIds = settings.GetDoorIds();
			var takenDoors = await db.DoorIdAssignment.FilterSoftDeleted().Where(a => a.IOPanelId == panelId && doorIds.Contains(a.AssignmentId)).Select(a => a.AssignmentId).ToListAsync();
			List<int> availableIds = settings.GetDoorIds().Where(a => !takenDoors.Contains(a)).ToList();

			// AvailableDoorIds is only filled for Modify; View, Delete and null-permission
			// requests receive null there.
			var retVal = new GetDoorConnectionInfoResponse
			{
				PanelConnectionType = panelConnectionType,
				ConnectionString = connectionString,
				SharedPortConnectionFeature = sharedPortConnectionFeature,
				Description = door?.Description,
				AvailableDoorIds = permission == Permissions.Modify
					? availableIds
					: null,
				AttributesToBeExcluded = excludeComponentTypesAttributes,
				Input1 = input1 == default
					? default(int?)
					: input1.SourceId,
				Input1Time = input1?.FilterTime,
				Input2 = input2 == default
					? (int?)default
					: input2.SourceId,
				Input2Time = input2?.FilterTime,
				RelayOutput = relayOutput == default
					? -1
					: relayOutput.Index,
				RelayOutputTime = door?.DriveTime,
				DoorId = door?.Id,
				Door1 = door1 == default
					? (int?)default
					: door1.Id,
				Door2 = door2 == default
					? (int?)default
					: door2.Id,
			};

			return new OkObjectResult(retVal);
		}
	}
}
