/*
 * Handles a PUT that rewrites the input and relay configuration of one panel. The panel is loaded
 * with its input and relay items, and each existing item is matched by its index on the panel to
 * an entry in the request, whose fields then overwrite it. Time zones and holiday groups named by
 * id are looked up within the panel's partition, under the session's permissions, before being
 * attached. Items whose tracked state changed get an admin activity record and their message cache
 * entry cleared. The edited set is then checked by ValidatePOEIO and Validate, and the panel is
 * saved through SaveLinked only if both pass; any failure returns a validation error instead.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.STID.Server.Models.Commands.BasicCommands;
using ProtectorNet.STID.Server.Models.Responses;
using ProtectorNet.TaskManager;
using ProtectorNet.ValidationExtensions;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Documentation.Helpers;
using ProtectorNet.WebAPI.Models.Panels;
using ProtectorNet.WebAPI.Models.Panels.Assemblers;
using ProtectorNet.WebAPI.Models.Panels.QueryBuilders;
using ProtectorNet.WebAPI.Models.Panels.RequestModels;
using ProtectorNet.WebAPI.Models.Panels.ResponseModels;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Returns the number of changes SaveLinked reports along with the panel id, or a
        /// validation error. The route value {PanelId} binds to panelId because ASP.NET Core route
        /// binding ignores case.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Panels)]
        [HttpPut("/api/Panels/{PanelId}/IO")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateIO([FromRoute] int panelId, [FromBody] UpdateIO request)
        {
            // The same context and session serve every query below; the session also supplies the
            // tenant id used in each cache key.
            var db = await GetDb();
            var session = await GetAdminSession();

            // Walking from sites that are not soft deleted means a panel under a soft-deleted site
            // is not found even if the panel itself is live. Both Include calls are needed because
            // the loops and ValidatePOEIO read these collections from the loaded panel.
            var item = await db.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(session, Permissions.Edit_Panels)
                .FilterSoftDeleted()
                .Include(a => a.InputConfigurationItems)
                .Include(a => a.RelayConfigurationItems)
                .Where(a => a.Id == panelId)
                .FirstOrDefaultAsync();

            // A missing id, a soft-deleted panel and a panel the session may not edit all end here
            // with the same PanelNotFound error.
            if (item == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound));

            // When this check fails, both loops are skipped and the panel's unedited items still
            // go through validation and saving below.
            if (PanelModelHelpers.PRS<HardwarePanel>(PanelModelHelpers.IsNot<HardwarePanel>(item)))
            {
                #region Inputs

                // Only existing items are updated: request entries whose index matches no input
                // are ignored, and inputs with no matching entry keep their current settings.
                foreach (var existingInput in item.InputConfigurationItems.OfType<IOInputConfiguration>())
                {
                    // If the request holds two entries with the same index, only the first is
                    // applied.
                    var newInputConfig = request.Inputs
                        .Where(a => a.IndexOnPanel == existingInput.IndexOnPanel)
                        .FirstOrDefault();

                    if (newInputConfig != null)
                    {
                        // Check if the door contact is held by a door - if so then it cannot be changed
                        if (existingInput.InputUsageVal == InputUsage.DoorMonitoring &&
                            existingInput.InputUsageVal != newInputConfig.InputUsageVal)
                        {
                            // The door search covers only doors on this panel that are not soft
                            // deleted and read this exact input by its Id, so a contact used by a
                            // door elsewhere does not block the change.
                            var associatedDoor = db.MonitoredDoors
                                .FilterSoftDeleted()
                                .Where(a => a.ParentPanelId == item.Id)
                                .Where(e => e.InputId == existingInput.Id)
                                .FirstOrDefault();

                            if (associatedDoor != null)
                            {
                                // Returning here leaves edits already made to earlier items in
                                // memory only, since SaveLinked is never reached in this method.
                                return await ReturnValidationError(request,
                                    new ValidationResult(string.Format(Validation.DoorContactInUse, associatedDoor.Name),
                                        new[] { "InputUsageVal" }));
                            }
                        }

                        // Every listed field is replaced outright, so a value left out of the
                        // request entry overwrites the stored one with whatever the request model
                        // holds.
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
                        // A null name falls back to the index, so input 3 becomes "Input 3".
                        existingInput.Name = newInputConfig.Name ?? "Input " + existingInput.IndexOnPanel;
                        existingInput.UnconditionalPulse = newInputConfig.UnconditionalPulse;

                        // An id of zero or less clears the link. A positive id equal to the
                        // current one is left as it is, with no query.
                        if (newInputConfig.TimeZoneId > 0)
                        {
                            if (newInputConfig.TimeZoneId != existingInput.TimeZoneId)
                            {
                                // Query to ensure that the time zone is in the context's partition, and that the user has access to it.
                                var inputTz = await db.InputTimeZones
                                    .FilterSoftDeleted()
                                    .FilterActorByPermission(session, Permissions.Edit_Input_TimeZones, Permissions.Edit_Panels)
                                    .Where(a => a.PartitionId == item.PartitionId && a.Id == newInputConfig.TimeZoneId)
                                    .FirstOrDefaultAsync();

                                // A zone that exists but lies in another partition, is soft
                                // deleted or is outside the session's permissions is reported the
                                // same way as a missing one.
                                if (inputTz == null)
                                {
                                    return await ReturnValidationError(request,
                                        new ValidationResult(string.Format(Validation.InputTimeZoneForInputNotFound, newInputConfig.Name),
                                            new[] { "TimeZoneId" }));
                                }

                                // The loaded entity is assigned rather than the raw request id, so
                                // only a zone that passed the partition and permission checks is
                                // ever linked.
                                existingInput.TimeZone = inputTz;
                            }
                        }
                        else
                        {
                            existingInput.TimeZoneId = null;
                        }

                        // Same rule as the time zone: zero or less clears the group, and an
                        // unchanged positive id skips the lookup.
                        if (newInputConfig.HolidayGroupId > 0)
                        {
                            if (newInputConfig.HolidayGroupId != existingInput.HolidayGroupId)
                            {
                                // Query to ensure that the holiday group is in the context's partition, and that the user has access to it.
                                var holidayGroup = await db.HolidayDeviceGroups
                                    .FilterSoftDeleted()
                                    .FilterActorByPermission(session, Permissions.InputHolidayGroupEdit, Permissions.Edit_Panels)
                                    .Where(a => a.PartitionId == item.PartitionId && a.Id == newInputConfig.HolidayGroupId)
                                    .FirstOrDefaultAsync();

                                if (holidayGroup == null)
                                {
                                    return await ReturnValidationError(request,
                                        new ValidationResult(string.Format(Validation.InputHolidayGroupForInputNotFound, newInputConfig.Name),
                                            new[] { "HolidayGroupId" }));
                                }

                                existingInput.HolidayGroup = holidayGroup;
                            }
                        }
                        else
                        {
                            existingInput.HolidayGroupId = null;
                        }

                        // Only inputs whose tracked state is no longer Unchanged are logged and
                        // evicted from the cache; for input id 42 the evicted key is "Input::42".
                        var changes = FindChanges<PanelInputConfiguration, int>(db, existingInput.Id, a => a.Entity.Id);
                        if (changes.State != Microsoft.EntityFrameworkCore.EntityState.Unchanged)
                        {
                            _adminActivityFactory.Create(db, existingInput, ActivityType.PanelAlterIOConfigUPD);
                            _messageGenerator.ClearCacheEntry(session.TenantId, "Input::" + existingInput.Id);
                        }
                    }

                }
                #endregion

                #region Relays
                // Relays follow the same matching rules as inputs, first match per index and
                // unmatched items untouched, but have no door-in-use check.
                foreach (var existingRelay in item.RelayConfigurationItems.OfType<IORelayConfiguration>())
                {
                    var newRelayConfig = request.Relays
                        .Where(a => a.IndexOnPanel == existingRelay.IndexOnPanel)
                        .FirstOrDefault();

                    if (newRelayConfig != null)
                    {
                        existingRelay.Protected = newRelayConfig.Protected;
                        existingRelay.ResetValue = newRelayConfig.ResetValue;
                        existingRelay.IsNormallyClosed = newRelayConfig.IsNormallyClosed;
                        existingRelay.DoNotReportEvents = newRelayConfig.DoNotReportEvents;
                        existingRelay.Target = newRelayConfig.Target;
                        existingRelay.RelayUsageVal = newRelayConfig.RelayUsageVal;
                        // A null name falls back to the index, so relay 2 becomes "Output 2".
                        existingRelay.Name = newRelayConfig.Name ?? "Output " + existingRelay.IndexOnPanel;
                        existingRelay.DoorIndex = newRelayConfig.DoorIndex;


                        // Zero or less clears the output time zone; a positive id equal to the
                        // current one is kept without a query.
                        if (newRelayConfig.TimeZoneId > 0)
                        {
                            if (newRelayConfig.TimeZoneId != existingRelay.TimeZoneId)
                            {
                                // Query to ensure that the time zone is in the context's partition, and that the user has access to it.
                                var inputTz = await db.OutputTimeZones
                                    .FilterSoftDeleted()
                                    .FilterActorByPermission(session, Permissions.Edit_Output_TimeZones, Permissions.Edit_Panels)
                                    .Where(a => a.PartitionId == item.PartitionId && a.Id == newRelayConfig.TimeZoneId)
                                    .FirstOrDefaultAsync();

                                // A zone outside the panel's partition or the session's
                                // permissions is reported as not found.
                                if (inputTz == null)
                                {
                                    return await ReturnValidationError(request,
                                        new ValidationResult(string.Format(Validation.OutputTimeZoneForOutputNotFound, newRelayConfig.Name),
                                            new[] { "TimeZoneId" }));
                                }
                                existingRelay.TimeZone = inputTz;
                            }
                        }
                        else
                        {
                            existingRelay.TimeZoneId = null;
                        }

                        // Zero or less clears the holiday group; an unchanged positive id skips
                        // the lookup.
                        if (newRelayConfig.HolidayGroupId > 0)
                        {
                            if (newRelayConfig.HolidayGroupId != existingRelay.HolidayGroupId)
                            {
                                // Query to ensure that the holiday group is in the context's partition, and that the user has access to it.
                                var holidayGroup = await db.HolidayDeviceGroups
                                    .FilterSoftDeleted()
                                    .FilterActorByPermission(session, Permissions.InputHolidayGroupEdit, Permissions.Edit_Panels)
                                    .Where(a => a.PartitionId == item.PartitionId && a.Id == newRelayConfig.HolidayGroupId)
                                    .FirstOrDefaultAsync();

                                // As with inputs, a group in another partition is reported as
                                // missing.
                                if (holidayGroup == null)
                                {
                                    return await ReturnValidationError(request,
                                        new ValidationResult(string.Format(Validation.OutputHolidayGroupForOutputNotFound, newRelayConfig.Name),
                                            new[] { "HolidayGroupId" }));
                                }

                                existingRelay.HolidayGroup = holidayGroup;
                            }
                        }
                        else
                        {
                            existingRelay.HolidayGroupId = null;
                        }


                        // Logging and cache eviction happen only for relays whose tracked state
                        // changed; for relay id 7 the key is "Relay::7".
                        var changes = FindChanges<PanelRelayConfiguration, int>(db, existingRelay.Id, a => a.Entity.Id);
                        if (changes.State != Microsoft.EntityFrameworkCore.EntityState.Unchanged)
                        {
                            _adminActivityFactory.Create(db, existingRelay, ActivityType.PanelAlterIOConfigUPD);
                            _messageGenerator.ClearCacheEntry(session.TenantId, "Relay::" + existingRelay.Id);
                        }
                    }

                }
                #endregion

            }


            // The check runs over the items as they now stand in memory, edits included, so a mix
            // of inputs and relays that is only invalid together is caught before anything is
            // saved.
            var results = ValidatePOEIO(item.InputConfigurationItems.OfType<IOInputConfiguration>(), item.RelayConfigurationItems.OfType<IORelayConfiguration>());

            // Every result is returned at once rather than just the first, so the caller sees all
            // conflicts in one response.
            if (results.Count() > 0)
            {
                return await ReturnValidationError(request, results.ToArray());
            }

            // A second, panel-wide check. When it fails, the errors come from
            // LastValidationResults rather than from a return value.
            if (Validate(item))
            {
                // SaveLinked writes the edits with a PanelEditApply activity, and its count
                // becomes Changes in the response. The panel's cache entry is cleared only after
                // that save.
                var changeCount = await _adminActivityFactory.SaveLinked(db, item, ActivityType.PanelEditApply);
                _messageGenerator.ClearCacheEntry(session.TenantId, "Panel::" + item.Id);
                return Ok(new GenericUpdateResponse()
                {
                    Changes = changeCount,
                    Id = panelId
                });
            }
            else
            {
                // Nothing has been saved on this path, so the tracked edits and activity records
                // stay unsaved in this method.
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
        }
    }
}
