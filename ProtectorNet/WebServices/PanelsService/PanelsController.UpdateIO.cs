/*
 * Applies a PUT request's input and relay settings to one panel the caller may edit, then saves
 * them with admin activity logging. It loads the panel with its input and relay lists in one
 * permission-filtered query. For non-PRS panels, each existing IO input and relay is paired with
 * the request entry that has the same IndexOnPanel, its fields are overwritten, and its time zone
 * and holiday group are resolved within the panel's partition. POE IO validation and panel
 * validation run next, and any failure returns a validation error. The only save in the method is
 * at the end, so an early return leaves the tracked edits unsaved. After a save, the panel's
 * message cache entry is cleared and its feature cache is refreshed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.AdminActivity;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static ProtectorNet.WebAPI.Common.BaseController;
using ProtectorNet.Obsidian;
using ProtectorNet.TaskManager;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// Cookie, API key and odyssey key authentication are all accepted for this controller.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelsController : SydeRo
    {

        /// <summary>
        /// The caller needs panel edit rights in at least one partition, and the query below
        /// narrows this to the one panel.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panel_IO)]
        [HttpPut("/api/Panels/{panelId}/IO")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateIO([FromRoute] int panelId, [FromBody] UpdateIO request)
        {
            // Every lookup and the final save share this context, so edits to tracked entities are
            // what SaveLinked persists.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The query walks non-deleted sites to their panels and keeps the panels this session
            // may edit. It eagerly loads both config lists because the loops below read them. A
            // panel the caller cannot edit gets the same not-found error as a missing one.
            var panel = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterActorByPermission(session, Permissions.Manage_Panel_IO).
                FilterSoftDeleted().Include(a => a.InputConfigurationItems).
                Include(a => a.RelayConfigurationItems).
                FirstOrDefaultAsync(a => a.Id == panelId);

            if (panel is null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound));
            }

            // PRS panels skip all per-item copying but still go through POE validation and the
            // save below.
            if (panel.IsNot().PRS())
            {
                // Only IOInputConfiguration items are edited. Inputs with no matching request
                // entry keep their values, and request entries whose index is not on the panel are
                // ignored.
                foreach (var existingInput in panel.InputConfigurationItems.OfType<IOInputConfiguration>())
                {
                    // If the request repeats an index, the first entry with that index wins.
                    var newInputConfig = request.Inputs.Where(a => a.IndexOnPanel == existingInput.IndexOnPanel).FirstOrDefault();

                    if (newInputConfig is not null)
                    {
                        // An input whose usage value is 2 may not change usage while a non-deleted
                        // monitored door on this panel points at it through InputId. The check
                        // runs before this input's fields are copied.
                        if (existingInput.InputUsageVal == (int)IOInputUsage.Door_Contact && existingInput.InputUsageVal != newInputConfig.InputUsageVal)
                        {
                            var associatedDoor = db.MonitoredDoors.FilterSoftDeleted()
                                .Where(a => a.ParentPanelId == panel.Id).FirstOrDefault(e => e.InputId == existingInput.Id);

                            if (associatedDoor is not null)
                            {
                                return await ReturnValidationError(request, new ValidationResult(
                                string.Format(Validation.DoorContactInUse, associatedDoor.Name), new[] { nameof(newInputConfig.InputUsageVal) }));
                            }
                        }

                        // Every field is overwritten, so a value left out of the request replaces
                        // the stored one with the DTO's default.
                        existingInput.InputActionCodeVal = newInputConfig.InputActionCodeVal;
                        existingInput.ReportEnd = newInputConfig.ReportEnd;
                        existingInput.ReportStart = newInputConfig.ReportStart;
                        existingInput.Delay = newInputConfig.Delay;
                        existingInput.DetectionTime = newInputConfig.DetectionTime;
                        existingInput.Duration = newInputConfig.Duration;
                        existingInput.TargetedOutputs = newInputConfig.TargetedOutputs;
                        existingInput.DoorIndex = newInputConfig.DoorIndex;
                        existingInput.InputUsageVal = newInputConfig.InputUsageVal;
                        existingInput.IsInverted = newInputConfig.IsInverted;
                        existingInput.IsSupervised = newInputConfig.IsSupervised;
                        // A null name falls back to the index, so index 3 becomes "Input 3".
                        existingInput.Name = newInputConfig.Name ?? $"Input {existingInput.IndexOnPanel}";
                        existingInput.UnconditionalPulse = newInputConfig.UnconditionalPulse;

                        // A positive id assigns a time zone, and zero or a negative id clears it.
                        if (newInputConfig.TimeZoneId > 0)
                        {
                            // The time zone is looked up only when the id changes, so an unchanged
                            // id is not checked again against permissions or partition.
                            if (newInputConfig.TimeZoneId != existingInput.TimeZoneId)
                            {
                                //get timezone
                                var inputTz = await db.InputTimeZones.FilterActorByPermission(session,
                                    Permissions.Edit_Input_TimeZones, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newInputConfig.TimeZoneId).FirstOrDefaultAsync();

                                // The time zone must be non-deleted, in the panel's partition and
                                // editable by the session.
                                if (inputTz is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(
                                    string.Format(Validation.InputTimeZoneForInputNotFound, newInputConfig.Name), new[] { nameof(newInputConfig.TimeZoneId) }));
                                }

                                // The navigation property is set rather than the Id, so the loaded
                                // entity is attached.
                                existingInput.TimeZone = inputTz;
                            }
                        }
                        else
                        {
                            existingInput.TimeZoneId = null;
                        }

                        // Holiday groups follow the same rule as time zones: a positive id
                        // assigns, anything else clears, and a lookup happens only when the id
                        // changes.
                        if (newInputConfig.HolidayGroupId > 0)
                        {
                            if (newInputConfig.HolidayGroupId != existingInput.HolidayGroupId)
                            {
                                var holidayGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session,
                                    Permissions.Edit_Device_Holiday_Groups, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newInputConfig.HolidayGroupId).FirstOrDefaultAsync();

                                if (holidayGroup is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(
                                    string.Format(Validation.InputHolidayGroupForInputNotFound, newInputConfig.Name), new[] { nameof(newInputConfig.HolidayGroupId) }));
                                }

                                existingInput.HolidayGroup = holidayGroup;
                            }
                        }
                        else
                        {
                            existingInput.HolidayGroupId = null;
                        }

                        // Gets the change-tracker entry for this input, matched by Id, so logging
                        // and cache clearing happen only for inputs that were actually modified.
                        var changes = FindChanges<PanelInputConfiguration, int>(db, existingInput.Id, a => a.Entity.Id);
                        if (changes.State != EntityState.Unchanged)
                        {
                            _adminActivityFactory.Create(db, existingInput, ActivityType.Modified);
                            // The cached message for this input is cleared so it is rebuilt from
                            // the new settings.
                            _messageGenerator.ClearCacheEntry(session.TenantId, "Input::" + existingInput.Id);
                        }
                    }
                }

                // Relays follow the input pattern with no door-contact check. Time zones come from
                // the output time zone set.
                foreach (var existingRelay in panel.RelayConfigurationItems.OfType<IORelayConfiguration>())
                {
                    // The first request relay with a matching index wins, and relays with no match
                    // keep their values.
                    var newRelayConfig = request.Relays.Where(a => a.IndexOnPanel == existingRelay.IndexOnPanel).FirstOrDefault();

                    if (newRelayConfig is not null)
                    {
                        existingRelay.Protected = newRelayConfig.Protected;
                        existingRelay.ResetValue = newRelayConfig.ResetValue;
                        existingRelay.IsNormallyClosed = newRelayConfig.IsNormallyClosed;
                        existingRelay.DoNotReportEvents = newRelayConfig.DoNotReportEvents;
                        existingRelay.Target = newRelayConfig.Target;
                        existingRelay.RelayUsageVal = newRelayConfig.RelayUsageVal;
                        // A null name falls back to the index, so index 2 becomes "Output 2".
                        existingRelay.Name = newRelayConfig.Name ?? $"Output {existingRelay.IndexOnPanel}";
                        existingRelay.DoorIndex = newRelayConfig.DoorIndex;

                        // A positive id assigns a time zone, zero or a negative id clears it, and
                        // a lookup happens only when the id changes.
                        if (newRelayConfig.TimeZoneId > 0)
                        {
                            if (newRelayConfig.TimeZoneId != existingRelay.TimeZoneId)
                            {
                                //get timezone
                                var outputTz = await db.OutputTimeZones.FilterActorByPermission(session,
                                    Permissions.Edit_Output_TimeZones, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newRelayConfig.TimeZoneId).FirstOrDefaultAsync();

                                // The output time zone must be non-deleted, in the panel's
                                // partition and editable by the session.
                                if (outputTz is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(
                                    string.Format(Validation.OutputTimeZoneForOutputNotFound, newRelayConfig.Name), new[] { nameof(newRelayConfig.TimeZoneId) }));
                                }

                                existingRelay.TimeZone = outputTz;
                            }
                        }
                        else
                        {
                            existingRelay.TimeZoneId = null;
                        }

                        // Holiday groups come from the same set used for inputs, but a missing
                        // group reports the output-specific error message.
                        if (newRelayConfig.HolidayGroupId > 0)
                        {
                            if (newRelayConfig.HolidayGroupId != existingRelay.HolidayGroupId)
                            {
                                var holidayGroup = await db.HolidayDeviceGroups.FilterActorByPermission(session,
                                    Permissions.Edit_Device_Holiday_Groups, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newRelayConfig.HolidayGroupId).FirstOrDefaultAsync();

                                if (holidayGroup is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(
                                    string.Format(Validation.OutputHolidayGroupForOutputNotFound, newRelayConfig.Name), new[] { nameof(newRelayConfig.HolidayGroupId) }));
                                }

                                existingRelay.HolidayGroup = holidayGroup;
                            }
                        }
                        else
                        {
                            existingRelay.HolidayGroupId = null;
                        }

                        // Only relays whose tracked state changed are logged and have their
                        // "Relay::" cache entry cleared.
                        var changes = FindChanges<PanelRelayConfiguration, int>(db, existingRelay.Id, a => a.Entity.Id);
                        if (changes.State != EntityState.Unchanged)
                        {
                            _adminActivityFactory.Create(db, existingRelay, ActivityType.Modified);
                            _messageGenerator.ClearCacheEntry(session.TenantId, "Relay::" + existingRelay.Id);
                        }
                    }
                }
            }

            // POE IO validation runs on every panel, PRS included. Any result aborts before the
            // save.
            var results = ValidatePOEIO(panel.InputConfigurationItems.OfType<IOInputConfiguration>(), panel.RelayConfigurationItems.OfType<IORelayConfiguration>());
            if (results.Count() > 0)
                return await ReturnValidationError(request, results.ToArray());

            // When Validate returns false, the method returns the results left in
            // LastValidationResults.
            if (Validate(panel))
            {
                // The save includes the linked activity records, and the returned change count
                // goes into the response.
                var changeCount = await _adminActivityFactory.SaveLinked(db, panel, ActivityType.UpdatedIO);
                // The panel's cached message is cleared only after a successful save.
                _messageGenerator.ClearCacheEntry(session.TenantId, "Panel::" + panel.Id);

                // Features are refreshed after the save, so the refresh runs only once validation
                // has passed.
                await _featureCache.UpdatePanelFeaturesAsync(session.TenantId, panel.Id);

                // The response echoes the route's panelId together with the saved change count.
                return new OkObjectResult(new GenericUpdateResponse()
                {
                    Changes = changeCount,
                    Id = panelId
                }); ;
            }

            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }
}
