/*
 * Handles a POST that registers a new hardware panel for the customer of the current admin
 * session. The request is checked in a fixed order before anything is built: model state,
 * customer, panel model, license limits, expander ranges, site access, and name and MAC
 * uniqueness. Each rejection goes through ReturnValidationError and ends the request early. A
 * door, elevator or IO panel is then built with default inputs and relays, given Wi-Fi and network
 * settings, and added to the context. For door panels it can also generate doors. It then records
 * the activity, clears stored byte tables, updates the unknown-panel tracker and notification, and
 * adds the panel to partition membership.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Adds one panel and returns its new Id; the request body is bound from JSON by
        /// JsonModelBinder rather than the default binder.
        /// </summary>
        [Route("api/panels/add")]
        [HttpPost]
        public async Task<ActionResult<GenericAddResponse>> AddPanel([ModelBinder(typeof(JsonModelBinder))] AddPanel request)
        {
            // Fails fast on attribute-level validation errors before any database or session work
            // is done.
            if (!ValidateModelState(out ActionResult validationFailure))
                return (ActionResult<GenericAddResponse>)validationFailure;

            var db = await GetDb();
            var session = await GetAdminSession();
            var byteTableDirector = _byteTableDirector;

            // The customer comes from the session, not the request, so a caller can only add
            // panels to its own customer.
            var customer = await db.Customers
                .FirstOrDefaultAsync(a => a.Id == session.CustomerId);

            if (customer == null)
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                    request,
                    new ValidationResult(Lang.Validation.CustomerNotFound));

            // An unknown PanelModelId gives null, which is reported as an invalid model rather
            // than an exception.
            var hardwareModel = await _panelModelManager.FindPanelModel(request.PanelModelId);
            if (hardwareModel == null)
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                    request, 
                    new ValidationResult(Lang.Validation.InvalidPanelModel));

            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
            // License usage counts each panel without expanders as one unit and each
            // expander-equipped panel as its expander count; for example, 3 plain panels plus
            // panels with 2 and 4 expanders give 3 + 6 = 9 units used.
            var numPanels = await db.Panels.BindCustomer(customer.Id)
                .FilterSoftDeleted()
                .Where(e => e.NumberOfIO8Expanders == 0)
                .CountAsync();
            var numIO8Panels = await db.Panels.BindCustomer(customer.Id)
                .FilterSoftDeleted()
                .Where(e => e.NumberOfIO8Expanders > 0)
                .SumAsync(a => a.NumberOfIO8Expanders);
            var numOfPanelsChanged = numIO8Panels + numPanels;

            // NetAXS hardware needs a license with at least one elevator; AxsHub hardware needs IO
            // support. Both checks run before the capacity and expander checks.
            if (hardwareModel.FirmwareDeviceType == FirmwareDeviceType.NetAXS && license.NumberOfElevators == 0)
            {
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                        request,
                        new ValidationResult(string.Format(Lang.Validation.LicenseNoElevators)));
            }

            if (hardwareModel.FirmwareDeviceType == FirmwareDeviceType.AxsHub && !license.SupportsIO)
            {
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                        request, 
                        new ValidationResult(string.Format(Lang.Validation.LicenseNoIO)));
            }

            // The new panel adds its requested expander count when the model supports expanders,
            // and 1 otherwise; with 9 units used and 2 expanders requested the total is 11, which
            // is rejected if the license allows 10.
            var numberOfPanelsAfter = numOfPanelsChanged + (hardwareModel.NumOfExpandersSupported > 0 ? request.NumberOfIO8Expanders : 1);
            if (numberOfPanelsAfter > license.NumberOfPanelsSupported)
            {
                return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                    request, 
                    new ValidationResult(string.Format(Lang.Validation.LicenseMaxPanels, license.NumberOfPanelsSupported)));
            }

            // AxsHub, NetAXS, and Ac3 IO or elevator panels must request 1 to 8 expanders; null, 0
            // or 9 and above are rejected against the NumberOfIO8Expanders field.
            if ((request.NumberOfIO8Expanders == null || request.NumberOfIO8Expanders == 0 || request.NumberOfIO8Expanders > 8) && 
                ( hardwareModel.FirmwareDeviceType == FirmwareDeviceType.AxsHub || hardwareModel.FirmwareDeviceType == FirmwareDeviceType.NetAXS ||
                    (hardwareModel.FirmwareDeviceType == FirmwareDeviceType.Ac3 && (hardwareModel.PanelType == PanelClassification.IO || hardwareModel.PanelType == PanelClassification.Elevator)) ))
            {
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                        request,
                        new ValidationResult(string.Format(Lang.Validation.ExpanderLimit8), new[] {"NumberOfIO8Expanders"}));
            }

            // Ac3 and Ac4 door panels must request 1 to 4 expanders, so an Ac4 door panel asking
            // for 5 fails here even though it would pass the 8 limit.
            if ((request.NumberOfIO8Expanders == null || request.NumberOfIO8Expanders == 0 || request.NumberOfIO8Expanders > 4) && (hardwareModel.FirmwareDeviceType == FirmwareDeviceType.Ac3 || hardwareModel.FirmwareDeviceType == FirmwareDeviceType.Ac4) &&
                    hardwareModel.PanelType == PanelClassification.DoorPanel
                )
            {
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                        request,
                        new ValidationResult(string.Format(Lang.Validation.ExpanderLimit4), new[] { "NumberOfIO8Expanders" }));
            }

            // The site must be visible under the session's Sites and Panels permissions and not
            // soft-deleted; a hidden or deleted site gets the same SiteNotFound result as a
            // missing one. Partition is loaded because the new panel and time zones are placed in
            // it.
            var site = await db.Sites.Include("Partition").FilterActorByPermission(session, Permissions.Sites, Permissions.Panels).FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == request.SiteId);

            if (site == null)
                return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                    request, 
                    new ValidationResult(Lang.Validation.SiteNotFound));

            // Names must be unique within the site, compared case-insensitively, among the
            // customer's non-deleted panels.
            var don = db.Panels.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .Any(a => a.SiteId == request.SiteId&&a.Name.ToLower() == request.Name.ToLower());
            if (don ) 
                return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                                request,
                                new ValidationResult(Lang.Validation.NameInUse));

            // MAC addresses are checked across all of the customer's non-deleted panels, not just
            // this site, again ignoring case.
            var don2 = db.Panels.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .Any(a => a.PanelMacAddress.ToLower() == request.PanelMacAddress.ToLower());
            if (don2)
                return (ActionResult<GenericAddResponse>)await ReturnValidationError(
                                request,
                                new ValidationResult(Lang.Validation.MACInUse));

            ProtectorNet.Db.HardwarePanel panel = null;
            if (hardwareModel.PanelType == PanelClassification.DoorPanel)
            {
                var doorPanel = new Db.DoorPanel(customer, site.Partition, hardwareModel, site.Id, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword);
                panel = doorPanel;

                // PRS door panels take their expander count from the request (null becomes 0)
                // before their inputs and relays are set up. The setup is done after the count is
                // set and depends on it.
                if (doorPanel.Is<Db.DoorPanel>().PRS())
                {
                    panel.NumberOfIO8Expanders = (int)(request.NumberOfIO8Expanders ?? 0);
                    doorPanel.SetupPRSDoorInputsAndRelays();
                    // With door contact disabled, every default input set to door monitoring is
                    // switched to NotUsed; ToList snapshots the matching inputs before their usage
                    // is changed.
                    if (!request.EnableDoorContact)
                    {
                        foreach (var input in panel.InputConfigurationItems.Where(e => e.InputUsageVal == (int)PanelInputUsage.DoorMonitoring).ToList())
                        {
                            input.InputUsageVal = (int)PanelInputUsage.NotUsed;
                        }
                    }
                }
                else
                {
                    // Non-PRS door panels copy the model's integrated-motion flag and get the
                    // model's default inputs and relays instead of the PRS layout.
                    panel.IntegratedMotionEnabled = hardwareModel.HasIntegratedMotion;
                    doorPanel.SetupODMDefaultInputsAndRelays(hardwareModel);

                    if (!request.EnableDoorContact)
                    {
                        foreach (var input in panel.InputConfigurationItems.Where(e => e.InputUsageVal == (int)PanelInputUsage.DoorMonitoring).ToList())
                        {
                            input.InputUsageVal = (int)PanelInputUsage.NotUsed;
                        }
                    }
                }
            }
            else if (hardwareModel.PanelType == PanelClassification.Elevator)
            {
                // Elevator panels default to one expander when none was requested; only PRS
                // elevator panels get default relays and inputs here.
                var elevatorPanel = new Db.ElevatorPanel(customer, site.Partition, hardwareModel, site.Id, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword, request.NumberOfIO8Expanders ?? 1);

                if (elevatorPanel.Is<Db.ElevatorPanel>().PRS())
                    elevatorPanel.SetupDefaultRelaysAndInputs(customer);
                panel = elevatorPanel;
            }
            else if (hardwareModel.PanelType == PanelClassification.IO)
            {
                // IO panels always get default relays and inputs and default to one expander when
                // none was requested.
                var ioPanel = new Db.IOPanel(customer, site.Partition, hardwareModel, site.Id, request.Name, request.Description, request.PanelMacAddress, request.PanelPassword, request.NumberOfIO8Expanders ?? 1);
                panel = ioPanel;
                ioPanel.SetupDefaultRelaysAndInputs(customer);

                // Reuses the partition's non-deleted input time zone with the lowest Id. A new one
                // is created only when the partition has none.
                var inputTimeZone = db.InputTimeZones.Where(a => a.PartitionId == site.Partition.Id && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefault();
                if (inputTimeZone == null)
                {
                    // The new input time zone has one span per weekday, each running from 00:00 to
                    // 23:59 on the same date, all in always-monitored mode.
                    inputTimeZone = new InputTimeZone(Lang.DefaultNames.Input_TimeZone_AlwaysMonitored_Name, Lang.DefaultNames.Input_TimeZone_AlwaysMonitored_Description)
                    {
                        PartitionId = site.Partition.Id
                    };
                    db.InputTimeZones.Add(inputTimeZone);

                    inputTimeZone.TimeSpans.AddRange(
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored},
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Monday,   StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored},
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Tuesday,  StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored},
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored},
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored},
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Friday,   StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored},
                        new InputTimeSpan {DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = InputTimeZoneMode.AlwaysMonitored}
                    );
                }

                // The output time zone is handled the same way: the lowest-Id non-deleted zone in
                // the partition, or a new always-on zone with seven full-day spans.
                var outputTimeZone = db.OutputTimeZones.Where(a => a.PartitionId == site.Partition.Id && a.DeletedOn == null).OrderBy(a => a.Id).FirstOrDefault();
                if (outputTimeZone == null)
                {
                    outputTimeZone = new OutputTimeZone(Lang.DefaultNames.Output_TimeZone_AlwaysOn_Name, Lang.DefaultNames.Output_TimeZone_AlwaysOn_Description)
                    {
                        PartitionId = site.Partition.Id
                    };
                    db.OutputTimeZones.Add(outputTimeZone);

                    outputTimeZone.TimeSpans.AddRange(
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Sunday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn},
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Monday,   StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn},
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Tuesday,  StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn},
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Wednesday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn},
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Thursday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn},
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Friday,   StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn},
                        new OutputTimeSpan {DayOfWeek = DayOfWeek.Saturday, StartTime = new DateTime(2012, 1, 1, 0, 0, 0), StopTime = new DateTime(2012, 1, 1, 23, 59, 0), TimeSpanState = OutputTimeZoneMode.AlwaysOn}
                    );
                }
            }

            panel.TamperSensorEnabled = request.EnableTamperSensor;
            panel.Installed = request.Installed;

            // Models with built-in Wi-Fi require an SSID; the passphrase is stored in encrypted
            // form through AsEncrypted, not as received.
            if (hardwareModel.HasIntegratedWifi)
            {
                if (string.IsNullOrEmpty(request.WifiSSID))
                {
                    return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                        request, 
                        new ValidationResult(Lang.Validation.WifiSSIDRequired, new[] { "WifiSSID" }));
                }
                else
                {
                    panel.WifiSSID = request.WifiSSID;
                    panel.WifiPassphrase = request.WifiPassphrase.AsEncrypted();
                    panel.WifiSecurityType = request.WifiSecurityType;
                }
            }

            // ConnectionModeVal is cast straight to TCPConnectionMode; only Static mode needs
            // address settings.
            panel.ConnectionMode = (TCPConnectionMode)request.ConnectionModeVal;
            if ( panel.ConnectionMode == TCPConnectionMode.Static)
            {
                // Static mode requires both IP address and subnet mask, checked in that order so
                // only the first missing one is reported.
                if (string.IsNullOrEmpty(request.PanelIPAddress))
                {
                    return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                        request, 
                        new ValidationResult(Lang.Validation.PanelIPRequired, new[] {"PanelIPAddress"}));
                }
                else if (string.IsNullOrEmpty(request.PanelSubnetMask))
                {
                    return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                        request, 
                        new ValidationResult(Lang.Validation.PanelSubnetRequired, new[] {"PanelSubnetMask"}));
                }
                else
                {
                    panel.PanelIPAddress = request.PanelIPAddress;
                    panel.PanelSubnetMask = request.PanelSubnetMask;
                    // Empty gateway and DNS values are stored as null rather than as empty
                    // strings.
                    panel.GatewayIPAddress = string.IsNullOrEmpty(request.GatewayIPAddress) ? null : request.GatewayIPAddress;
                    panel.DnsIPAddress = string.IsNullOrEmpty(request.DnsIPAddress) ? null : request.DnsIPAddress;
                }
            }
            
            db.Panels.Add(panel);

            // Both counters stay 0 when doors are not generated, which keeps the partial-doors
            // message at the end from being used.
            var availableDoors = 0;
            var doorGenerationSizeLimit = 0;
            // Doors are generated only for door panels whose request asks for it and only when the
            // session has Doors permission on the site's partition. Without that permission the
            // panel is still added, just without doors.
            if(panel.Is<HardwarePanel>().Door() && request.AutoAddDoors)
            {
                bool any = db.Partitions.FilterPartitionByPermission(session, Permissions.Doors).Any(e => e.Id == site.PartitionId);
                if (any)
                {
                    // Non-PRS panels get the model's door count; PRS panels get two doors per
                    // expander, so 3 expanders give 6 doors.
                    availableDoors = panel.Is<HardwarePanel>().PRS() == false ? hardwareModel.NumOfDoorsSupported : (int)(request.NumberOfIO8Expanders * 2);
                    doorGenerationSizeLimit = panel.Is<HardwarePanel>().PRS() == false ? hardwareModel.NumOfDoorsSupported : (int)(request.NumberOfIO8Expanders * 2);

                    //Auto add doors that are coming with the panel, only if there are available doors left
                    var numOfDoors = await db.Doors.BindCustomer(customer.Id).FilterSoftDeleted().CountAsync();
                    // The doors still free under the license must cover every door to be
                    // generated. With 50 allowed and 46 in use, 4 are left and 6 needed gives -2,
                    // so the request is rejected.
                    var doorsLeft = license.NumberOfDoorsSupported - numOfDoors;
                    if (doorsLeft - availableDoors < 0)
                    {
                        return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                            request,
                            new ValidationResult(string.Format(Lang.Validation.LicenseMaxDoors, license.NumberOfDoorsSupported))
                        );
                    }

                    // One door and reader name pair is produced per generated door, derived from
                    // the panel name and read below by zero-based position.
                    var generatedNames = DoorNameGenerator.GenerateDoorNamesFromPanelName(request.Name, doorGenerationSizeLimit);

                    try
                    {
                        // Prefers the partition's default "always card" door time zone visible to
                        // the session. An Id of 0 means none was found, so any visible one in the
                        // partition is taken instead; FirstAsync throws if there is none at all.
                        var doorTimeZoneId = await db.DoorTimeZones
                            .FilterActorByPermission(session, Permissions.DoorTimeZones, Permissions.Doors)
                            .FilterSoftDeleted()
                            .Where(a => a.PartitionId == panel.PartitionId && a.Name == Lang.DefaultNames.Door_TimeZone_AlwaysCard)
                            .Select(a => a.Id).FirstOrDefaultAsync();
                        if (doorTimeZoneId == 0)
                        {
                            doorTimeZoneId = await db.DoorTimeZones
                                .FilterActorByPermission(session, Permissions.DoorTimeZones, Permissions.Doors)
                                .FilterSoftDeleted()
                                .Where(a => a.PartitionId == panel.PartitionId).Select(a => a.Id).FirstAsync();
                        }

                        // The holiday group is chosen the same way: the "no holidays" default by
                        // name first, then any visible group in the partition.
                        var holidayTimeZoneGroup = await db.HolidayDoorGroups
                            .FilterActorByPermission(session, Permissions.HolidayGroups, Permissions.Doors)
                            .FilterSoftDeleted()
                            .Where(a => a.PartitionId == panel.PartitionId && a.Name == Lang.DefaultNames.HolidayGroup_NoHolidays)
                            .Select(a => a.Id).FirstOrDefaultAsync();
                        if (holidayTimeZoneGroup == 0)
                            holidayTimeZoneGroup = await db.HolidayDoorGroups
                                .FilterActorByPermission(session, Permissions.HolidayGroups, Permissions.Doors)
                                .FilterSoftDeleted()
                                .Where(a => a.PartitionId == panel.PartitionId).Select(a => a.Id).FirstAsync();

                        // The loop runs from 1, so door index, reader index and name position are
                        // all i - 1; a limit of 4 produces doors at indexes 0 to 3, each linked to
                        // this panel.
                        for (int i = 1; i <= doorGenerationSizeLimit; i++)
                        {
                            _ = await DoorHelpers.AddDoor(Request, session, db, customer, hardwareModel, panel as DoorPanel, new AddDoorWithPanel
                            {
                                Description = Lang.DefaultNames.Door_Description,
                                DoorTimeZoneId = doorTimeZoneId,
                                HolidayTimeZoneGroupId = holidayTimeZoneGroup,
                                Name = generatedNames.ElementAt(i - 1).DoorName,
                                IndexOnPanel = i - 1,
                                InsideReaderIndexOnPanel = i - 1,
                                InsideReaderName = generatedNames.ElementAt(i - 1).ReaderName,
                                InsideReaderDescription = Lang.DefaultNames.Reader_Description
                            });
                        }
                    }
                    catch (ValidationErrorException ex)
                    {
                        // Validation failures raised while adding any generated door are reported
                        // with the errors they carry.
                        return (ActionResult<GenericAddResponse>) await ReturnValidationError(
                            request, 
                            ex.ValidationResults);
                    }
                }
            }
            // Records an Added activity for the panel using the same database context.
            await _adminActivityFactory.SaveLinked(db, panel, ActivityType.Added);

            // Clears stored byte tables for this tenant and the panel's Id, cast to uint.
            await byteTableDirector.ClearStoredTables(session.TenantId, (uint)panel.Id);

            // The panel's MAC is removed from the unknown-panel tracker, and the tenant's
            // remaining unknown count is pushed as a realtime notification.
            _unknownPanelTracker.Remove(panel.PanelMacAddress);
            var panelsLeft = _unknownPanelTracker.GetPanels(session.TenantId).Count;
            await _realtimeNotificationReporter.UnknownPanelConnected(session.TenantId, panelsLeft);
            // Adds the panel to partition-based Panels permissions for the session, using the
            // privilege cache.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Panels, panel.PartitionId, panel);

            // When doors were generated with a limit below the computed available count, the
            // response includes the partial-doors license message with the limit; otherwise it
            // carries only the new Id.
            if (request.AutoAddDoors && doorGenerationSizeLimit < availableDoors)
            {
                return new OkObjectResult(new GenericAddResponse
                {
                    Id = panel.Id,
                    Message = string.Format(Lang.Validation.LicenseMaxDoorsPartial, license.NumberOfDoorsSupported, doorGenerationSizeLimit)
                });
            }
            else
            {
                return new OkObjectResult(new GenericAddResponse
                {
                    Id = panel.Id
                });
            }
        }
    }
}
