/*
 * Creates a panel at a site for the session's customer from a POST body and returns the new
 * panel's id. The request, license limits, site access and name and MAC uniqueness are checked
 * first, and each failed check ends the request with a validation error. The code then builds a
 * door, elevator or IO panel with default inputs and relays, and applies the Wi-Fi, network and
 * encryption settings. For door panels, when asked, it adds doors up to the remaining door
 * license. It then records the admin activity, and the panel id drives the byte-table,
 * unknown-panel, partition-privilege and feature-cache updates, so these follow the activity save.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Site = ProtectorNet.Db.Site;

namespace ProtectorNet.WebServices.PanelsService;

public partial class PanelsController : SydeRo
{
	/// <summary>
	/// Callers need the panel-add permission in at least one partition; the site lookup below
	/// narrows this to the chosen site.
	/// </summary>
	[RequiresAccessToAnyPartition(Permissions.Add_Panels)]
	[HttpPost("/api/Panels")]
	[SwaggerNotDocumented]
	public async Task<ActionResult<GenericAddResponse>> AddPanel([FromBody] AddPanel request)
	{
		// Rejects a request that fails model binding or data-annotation validation before any
		// database work.
		if (!ValidateModelState(out ActionResult mvcResult))
		{
			return (ActionResult<GenericAddResponse>)mvcResult;
		}
		using (MainDatabaseContext db = await GetDb())
		{
			HCCustomSession session = await GetAdminSession();
			IByteTableDirector byteTableDirector = _byteTableDirector;
			// The customer comes from the session, not the request, so a panel is always created
			// for the caller's own customer.
			Customer customer = await db.Customers.Where((Customer a) => a.Id == session.CustomerId).FirstOrDefaultAsync();
			if (customer == null)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound)));
			}
			// An unknown model id ends the request here, because the model decides the panel type,
			// expander limits, door count and Wi-Fi handling below.
			IPanelModel panelModel = await _panelModelManager.FindPanelModel(request.PanelModelId);
			if (panelModel == null)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.InvalidPanelModel)));
			}
			ILicenseInfo licenseInfo = await _licenseDirector.GetLicense(session.TenantId, customer, false);
			// Elevator firmware needs at least one licensed elevator, and the 64-point IO firmware
			// needs IO support in the license.
			if (panelModel.FirmwareDeviceType == FirmwareDeviceType.ELEVATOR64 && licenseInfo.NumberOfElevators == 0)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseNoElevators))));
			}
			if (panelModel.FirmwareDeviceType == FirmwareDeviceType.IO64 && !licenseInfo.SupportsIO)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseNoIO))));
			}
			// Current license usage for the Doors and Elevators values; both go into the total
			// panel check below.
			int numberOfPanels = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
			int numberOfElevators = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
			// Total expanders already used by panels whose model string is one of the two IO
			// masters, skipping soft-deleted ones and panels with no expanders.
			int numberOfIO = await db.Panels.FilterSoftDeleted().Where((HardwarePanel e) => (e.PanelModel == "POE-IO-64" || e.PanelModel == "PRS-IO-Master") && e.NumberOfIO8Expanders > 0).SumAsync((HardwarePanel a) => a.NumberOfIO8Expanders);
			bool useIO8Expanders = panelModel.FirmwareDeviceType == FirmwareDeviceType.IO64 || (panelModel.FirmwareDeviceType == FirmwareDeviceType.PRSMaster && panelModel.PanelType == PanelClassification.InputOutput);
			// For IO-type models the new expanders must fit the license: with 5 in use, 3
			// requested and 6 licensed, 5 + 3 = 8 > 6 and the request fails. A model that supports
			// no expanders counts as 1. If the count is null the nullable sum is null, the
			// comparison is false and the check passes.
			if (useIO8Expanders && numberOfIO + ((panelModel.NumOfExpandersSupported <= 0) ? 1 : request.NumberOfIO8Expanders) > licenseInfo.NumberOfIOExpanders)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxIOExpanders, licenseInfo.NumberOfIOExpanders))));
			}
			// The doors and elevators usage plus the IO expander total must not exceed the
			// licensed panel count.
			if (numberOfPanels + numberOfElevators + numberOfIO > licenseInfo.NumberOfPanelsSupported)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxPanels, licenseInfo.NumberOfPanelsSupported))));
			}
			// For IO, elevator and IO or elevator relay-station models, a given expander count
			// must be 1 to 8; a null count skips this check.
			if (request.NumberOfIO8Expanders.HasValue && (request.NumberOfIO8Expanders == 0 || request.NumberOfIO8Expanders > 8) && (panelModel.FirmwareDeviceType == FirmwareDeviceType.IO64 || panelModel.FirmwareDeviceType == FirmwareDeviceType.ELEVATOR64 || (panelModel.FirmwareDeviceType == FirmwareDeviceType.PRSMaster && (panelModel.PanelType == PanelClassification.InputOutput || panelModel.PanelType == PanelClassification.Elevator))))
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.ExpanderLimit8), new string[1] { "NumberOfIO8Expanders" })));
			}
			// Door-type relay-station and portal-controller models allow 1 to 4 expanders.
			if (request.NumberOfIO8Expanders.HasValue && (request.NumberOfIO8Expanders == 0 || request.NumberOfIO8Expanders > 4) && (panelModel.FirmwareDeviceType == FirmwareDeviceType.PRSMaster || panelModel.FirmwareDeviceType == FirmwareDeviceType.PRSMasterOSDP) && panelModel.PanelType == PanelClassification.Door)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.ExpanderLimit4), new string[1] { "NumberOfIO8Expanders" })));
			}
			// The site must exist, not be soft-deleted, and be visible to the session under the
			// site-view and panel-add permissions. Partition is loaded because every panel type
			// and the time-zone lookups use site.Partition.
			Site site = await db.Sites.Include("Partition").FilterActorByPermission(session, Permissions.View_Sites, Permissions.Add_Panels).FilterSoftDeleted().Where((Site a) => a.Id == request.SiteId)
				.FirstOrDefaultAsync();
			if (site == null)
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.SiteNotFound)));
			}
			// Panel names are compared case-insensitively and must be unique only within the
			// target site.
			if (db.Panels.BindCustomer(session.CustomerId).FilterSoftDeleted().Any((HardwarePanel a) => a.SiteId == request.SiteId && a.Name.ToLower() == request.Name.ToLower()))
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.NameInUse)));
			}
			// MAC addresses must be unique across all of the customer's non-deleted panels in any
			// site, compared case-insensitively.
			if (db.Panels.BindCustomer(session.CustomerId).FilterSoftDeleted().Any((HardwarePanel a) => a.PanelMacAddress.ToLower() == request.PanelMacAddress.ToLower()))
			{
				return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.MACInUse)));
			}
			HardwarePanel panel = null;
			if (panelModel.PanelType == PanelClassification.Door)
			{
				DoorPanel doorPanel = new DoorPanel(customer, site.Partition, panelModel, site.Id, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword);
				// PRS door panels take the requested expander count (null becomes 0) and their own
				// input and relay layout. Other door panels take integrated motion and the default
				// layout from the model.
				if (doorPanel.Is<DoorPanel>().PRS())
				{
					doorPanel.NumberOfIO8Expanders = request.NumberOfIO8Expanders ?? 0;
					doorPanel.SetupPRSDoorInputsAndRelays();
				}
				else
				{
					doorPanel.IntegratedMotionEnabled = panelModel.HasIntegratedMotion;
					doorPanel.SetupODMDefaultInputsAndRelays(panelModel);
				}
				// When the door contact is turned off, every input whose usage value is 2 is reset
				// to 0.
				if (!request.EnableDoorContact)
				{
					List<PanelInputConfiguration> list = doorPanel.InputConfigurationItems.Where((PanelInputConfiguration e) => e.InputUsageVal == (int)IOInputUsage.Door_Contact).ToList();
					foreach (PanelInputConfiguration item in list)
					{
						item.InputUsageVal = (int)IOInputUsage.Disable;
					}
				}
				panel = doorPanel;
			}
			else if (panelModel.PanelType == PanelClassification.Elevator)
			{
				// Elevator panels default to one expander when none is given; only PRS elevators
				// get default relays and inputs here.
				ElevatorPanel elevatorPanel = new ElevatorPanel(customer, site.Partition, panelModel, site.Id, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword, (request.NumberOfIO8Expanders ?? 1));
				if (elevatorPanel.Is<ElevatorPanel>().PRS())
				{
					elevatorPanel.SetupDefaultRelaysAndInputs(customer);
				}
				panel = elevatorPanel;
			}
			else if (panelModel.PanelType == PanelClassification.InputOutput)
			{
				// IO panels also default to one expander and always get default relays and inputs.
				IOPanel ioPanel = new IOPanel(customer, site.Partition, panelModel, site.Id, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword, (request.NumberOfIO8Expanders ?? 1));
				panel = ioPanel;
				ioPanel.SetupDefaultRelaysAndInputs(customer);
				// Reuses the partition's lowest-id non-deleted input time zone. Only when the
				// partition has none is an always-monitored zone created, with one span per
				// weekday from 00:00 to 23:59.
				InputTimeZone inputTimeZone = db.InputTimeZones.Where((InputTimeZone a) => a.PartitionId == site.Partition.Id && a.DeletedOn == null).OrderBy((InputTimeZone a) => a.Id).FirstOrDefault();
				if (inputTimeZone == null)
				{
					inputTimeZone = new InputTimeZone(DefaultNames.Input_TimeZone_AlwaysMonitored_Name, DefaultNames.Input_TimeZone_AlwaysMonitored_Description)
					{
						PartitionId = site.Partition.Id
					};
					// The new zone is added to the context here, so it is saved together with the
					// panel.
					db.InputTimeZones.Add(inputTimeZone);
					inputTimeZone.TimeSpans.AddRange(new InputTimeSpan[7]
					{
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Sunday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						},
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Monday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						},
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Tuesday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						},
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Wednesday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						},
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Thursday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						},
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Friday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						},
						new InputTimeSpan
						{
							DayOfWeek = DayOfWeek.Saturday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = InputTimeZoneMode.Allowed
						}
					});
				}
				// Same lookup-or-create rule for output time zones: the lowest-id live zone, or a
				// new always-on zone with seven full-day spans.
				OutputTimeZone outputTimeZone = db.OutputTimeZones.Where((OutputTimeZone a) => a.PartitionId == site.Partition.Id && a.DeletedOn == null).OrderBy((OutputTimeZone a) => a.Id).FirstOrDefault();
				if (outputTimeZone == null)
				{
					outputTimeZone = new OutputTimeZone(DefaultNames.Output_TimeZone_AlwaysOn_Name, DefaultNames.Output_TimeZone_AlwaysOn_Description)
					{
						PartitionId = site.Partition.Id
					};
					db.OutputTimeZones.Add(outputTimeZone);
					outputTimeZone.TimeSpans.AddRange(new OutputTimeSpan[7]
					{
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Sunday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						},
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Monday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						},
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Tuesday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						},
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Wednesday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						},
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Thursday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						},
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Friday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						},
						new OutputTimeSpan
						{
							DayOfWeek = DayOfWeek.Saturday,
							StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
							StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
							TimeSpanState = OutputTimeZoneMode.On
						}
					});
				}
			}
			// These settings apply to every panel type, so the chain above must always have set
			// panel.
			panel.TamperSensorEnabled = request.EnableTamperSensor;
			panel.Installed = request.Installed;
			// Models with built-in Wi-Fi need an SSID. The passphrase is stored only in its
			// AsEncrypted form.
			if (panelModel.HasIntegratedWifi)
			{
				if (string.IsNullOrEmpty(request.WifiSSID))
				{
					return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.WifiSSIDRequired, new string[1] { "WifiSSID" })));
				}
				panel.WifiSSID = request.WifiSSID;
				panel.WifiPassphrase = request.WifiPassphrase.AsEncrypted();
				panel.WifiSecurityType = request.WifiSecurityType;
			}
			// The raw request value is cast straight to the connection-mode enum.
			panel.ConnectionMode = (TCPConnectionMode)request.ConnectionModeVal;
			// Static mode needs an IP address and a subnet mask. An empty gateway or DNS entry is
			// stored as null, not as an empty string.
			if (panel.ConnectionMode == TCPConnectionMode.Static)
			{
				if (string.IsNullOrEmpty(request.PanelIPAddress))
				{
					return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.PanelIPRequired, new string[1] { "PanelIPAddress" })));
				}
				if (string.IsNullOrEmpty(request.PanelSubnetMask))
				{
					return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.PanelSubnetRequired, new string[1] { "PanelSubnetMask" })));
				}
				panel.PanelIPAddress = request.PanelIPAddress;
				panel.PanelSubnetMask = request.PanelSubnetMask;
				panel.GatewayIPAddress = (string.IsNullOrEmpty(request.GatewayIPAddress) ? null : request.GatewayIPAddress);
				panel.DnsIPAddress = (string.IsNullOrEmpty(request.DnsIPAddress) ? null : request.DnsIPAddress);
			}
			// When the byte-table options force encryption, AES is set whatever the request asked
			// for.
			if (_byteTableOptions.ForcePanelEncryption)
			{
				panel.AesFlag = AESMode.Enabled256Bit;
			}
			// The MAC is stored in upper case, matching the case-insensitive uniqueness check and
			// the tracker removal below.
			panel.PanelMacAddress = panel.PanelMacAddress.ToUpper();
			db.Panels.Add(panel);
			int maxNumberOfDoorsToAdd = 0;
			int numberOfDoorsToAdd = 0;
			// Doors are auto-added only for door panels, only on request, and only when the
			// session can view the security model of the site's partition.
			if (panel.Is<HardwarePanel>().Door() && request.AutoAddDoors && db.Partitions.FilterPartitionByPermission(session, Permissions.View_Partitions).Any((Partition e) => e.Id == site.PartitionId))
			{
				// PRS panels get two doors per expander, so 3 expanders give 6 doors; other panels
				// use the model's supported door count. The maximum is kept so a capped result can
				// be reported.
				maxNumberOfDoorsToAdd = (panel.Is<HardwarePanel>().PRS() ? ((request.NumberOfIO8Expanders ?? 0) * 2) : panelModel.NumOfDoorsSupported);
				numberOfDoorsToAdd = maxNumberOfDoorsToAdd;
				int numberOfDoorsInUse = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
				// Doors still free in the license: with 100 licensed and 97 in use, 3 remain. A
				// panel supporting 4 doors is then capped to 3 below. With none free, the request
				// fails.
				int numberOfDoorsLicensed = licenseInfo.NumberOfDoorsSupported - numberOfDoorsInUse;
				if (numberOfDoorsLicensed < 1)
				{
					return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxDoors, licenseInfo.NumberOfDoorsSupported))));
				}
				numberOfDoorsToAdd = ((numberOfDoorsToAdd > numberOfDoorsLicensed) ? numberOfDoorsLicensed : numberOfDoorsToAdd);
				// One generated door and reader name pair per door, taken by zero-based index in
				// the loop.
				IEnumerable<GeneratedDoorReaderName> generatedDoorNames = DoorNameGenerator.GenerateDoorNamesFromPanelName(request.Name, numberOfDoorsToAdd);
				try
				{
					// Prefers the partition's always-card door time zone and falls back to any
					// visible one. FirstOrDefaultAsync on an int id yields 0 when nothing matches,
					// so 0 means not found.
					int doorTimeZoneId = await db.DoorTimeZones.FilterActorByPermission(session, Permissions.Edit_Door_TimeZones, Permissions.View_Door_TimeZones).FilterSoftDeleted().Where((DoorTimeZone a) => a.PartitionId == panel.PartitionId && a.Name == DefaultNames.Door_TimeZone_AlwaysCard)
						.Select((DoorTimeZone a) => a.Id)
						.FirstOrDefaultAsync();
					if (doorTimeZoneId == 0)
					{
						doorTimeZoneId = await db.DoorTimeZones.FilterActorByPermission(session, Permissions.Edit_Door_TimeZones, Permissions.View_Door_TimeZones).FilterSoftDeleted().Where((DoorTimeZone a) => a.PartitionId == panel.PartitionId)
							.Select((DoorTimeZone a) => a.Id)
							.FirstOrDefaultAsync();
					}
					// Holiday groups follow the same rule: the no-holidays group first, then any
					// visible group in the partition.
					int holidayGroupId = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.Delete_Door_Holiday_Groups, Permissions.View_Door_Holiday_Groups).FilterSoftDeleted().Where((HolidayDoorGroup a) => a.PartitionId == panel.PartitionId && a.Name == DefaultNames.HolidayGroup_NoHolidays)
						.Select((HolidayDoorGroup a) => a.Id)
						.FirstOrDefaultAsync();
					if (holidayGroupId == 0)
					{
						holidayGroupId = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.Delete_Door_Holiday_Groups, Permissions.View_Door_Holiday_Groups).FilterSoftDeleted().Where((HolidayDoorGroup a) => a.PartitionId == panel.PartitionId)
							.Select((HolidayDoorGroup a) => a.Id)
							.FirstOrDefaultAsync();
					}
					// Both lookups must succeed before any door is created, so a missing default
					// never leaves a partial door set.
					if (doorTimeZoneId == 0)
					{
						return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.TimeZoneNotFound)));
					}
					if (holidayGroupId == 0)
					{
						return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, new ValidationResult(Validation.HolidayGroupNotFound)));
					}
					// The loop counter starts at 1, so the door slot and inside-reader slot are
					// both i - 1.
					for (int i = 1; i <= numberOfDoorsToAdd; i++)
					{
						Door door = await DoorHelpers.AddDoor(Request, session, db, customer, panelModel, panel as DoorPanel, new DoorsService.AddDoor
						{
							Description = DefaultNames.Door_Description,
							DoorTimeZoneId = doorTimeZoneId,
							HolidayTimeZoneGroupId = holidayGroupId,
							Name = generatedDoorNames.ElementAt(i - 1).DoorName,
							IndexOnPanel = i - 1,
							InsideReaderIndexOnPanel = i - 1,
							InsideReaderName = generatedDoorNames.ElementAt(i - 1).ReaderName,
							InsideReaderDescription = DefaultNames.Reader_Description
						});
						// Each created door is logged as an Add activity tied to the panel.
						_adminActivityFactory.Create(db, panel, ActivityType.Added, door, Array.Empty<string>());
					}
				}
				catch (ValidationErrorException ex)
				{
					// Validation failures raised while adding a door are returned as a validation
					// error response.
					return (ActionResult<GenericAddResponse>)(await BaseController.ReturnValidationError(request, ex.ValidationResults));
				}
			}
			// Records the panel's Create activity. The id-based cache steps below come after this
			// step.
			await _adminActivityFactory.SaveLinked(db, panel, ActivityType.Added, Array.Empty<string>());
			// Clears any stored byte tables held under the new panel id for this tenant.
			await byteTableDirector.ClearStoredTables(session.TenantId, new uint[1] { (uint)panel.Id });
			// The panel is no longer unknown, so its uppercased MAC leaves the tracker, and the
			// new unknown count goes to real-time clients.
			_unknownPanelTracker.Remove(panel.PanelMacAddress);
			int remainingUnknownPanels = _unknownPanelTracker.GetPanels(session.TenantId).Count;
			await _realtimeNotificationReporter.UnknownPanelConnected(session.TenantId, remainingUnknownPanels);
			// Applies the partition privilege update for the new panel under the panel-add
			// permission, then refreshes the panel's cached features.
			await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Panels, panel.PartitionId, panel);
			await _featureCache.UpdatePanelFeaturesAsync(session.TenantId, panel.Id);
			// When the license capped the auto-added doors, the response still succeeds but
			// carries a message with the licensed total and the number actually added.
			if (request.AutoAddDoors && numberOfDoorsToAdd < maxNumberOfDoorsToAdd)
			{
				return new OkObjectResult(new GenericAddResponse
				{
					Id = panel.Id,
					Message = string.Format(Validation.LicenseMaxDoorsPartial, licenseInfo.NumberOfDoorsSupported, numberOfDoorsToAdd)
				});
			}
			return new OkObjectResult(new GenericAddResponse
			{
				Id = panel.Id
			});
		}
	}
}
