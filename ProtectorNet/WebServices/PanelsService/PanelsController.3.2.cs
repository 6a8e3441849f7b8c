/*
 * Handles a PUT request that rewrites the input and relay settings of one panel, together with the
 * on/off actions, time zones and holiday groups tied to each input or relay. The panel is first
 * looked up through the caller's permissions. When it passes the PRS hardware check, each stored
 * input and relay is matched by IndexOnPanel to an entry in the request and overwritten in the
 * tracked context. Any failed lookup returns a validation error before this method calls
 * SaveLinked. After the loops, ValidatePRS and Validate must both pass before SaveLinked writes
 * the changes and logs the activity, and then the panel's cached message entry is cleared.
 */
using LinqKit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using static ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;

namespace ProtectorNet.WebServices.PanelsService;

    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Entry is allowed with any one of the three permissions, and the same permission set is
        /// applied again to the panel query below, so reaching the endpoint does not by itself
        /// grant access to every panel.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.CULive | Permissions.CUDelivery | Permissions.PRS_TeamMember)]
        [HttpPut("/api/Panels/{PanelId}/PRSIO")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePRSIO([FromRoute] int panelId, [FromBody] UpdatePRSIO request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Panels are reached through sites that are not soft-deleted, then narrowed to those
            // the session may see for the three permissions, and finally panels that are
            // themselves soft-deleted are dropped.
            var filtered = db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(session, Permissions.CULive | Permissions.CUDelivery | Permissions.PRS_TeamMember)
                .FilterSoftDeleted();

            // A missing panel and a panel hidden by the permission filter give the same
            // PanelNotFound error, so the response does not show which case applied.
            var panel = await filtered.FirstOrDefaultAsync(a => a.Id == panelId);

            if (panel == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PanelNotFound));
            }

            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);

            // OfType keeps only the PRS-specific subtypes, so inputs and relays of other
            // configuration types on this panel are never matched, changed or passed to
            // ValidatePRS.
            var inputs = await db.InputConfigurationItems.Where(a => a.ParentPanelId == panelId).OfType<PRSInputConfiguration>().ToListAsync();
            var outputs = await db.RelayConfigurationItems.Where(a => a.ParentPanelId == panelId).OfType<IORelayConfiguration>().ToListAsync();

            // Only panels that pass Is<HardwarePanel>().PRS() have their inputs and relays
            // rewritten. Any other panel goes straight to validation and saving with the
            // configurations it already has.
            if (panel.Is<HardwarePanel>().PRS())
            {
                // All actions of the panel are loaded once, so the on/off action lookups by id
                // below search this in-memory list instead of querying again for each input.
                var actionList = await db.PanelActions.Where(a => a.ParentPanelId == panelId).ToListAsync();
                foreach (var existingInput in inputs)
                {
                    // Request entries are matched to stored inputs by IndexOnPanel. A stored input
                    // with no matching entry keeps its settings, a request entry with no stored
                    // input is ignored, and if two entries share an index the first one wins.
                    var newInputConfig = request.Inputs.Where(a => a.IndexOnPanel == existingInput.IndexOnPanel).FirstOrDefault();
                    if (newInputConfig != null)
                    {
                        // An input can only stop being a door contact when no live monitored door
                        // on this panel points at it. For example, changing input 5 from
                        // DoorContact to another usage while a door references input 5's Id is
                        // rejected, and the door's name appears in the message.
                        if (existingInput.InputUsageVal == (int)PRSInputUsage.DoorContact && existingInput.InputUsageVal != newInputConfig.InputUsageVal)
                        {
                            var associatedDoor = db.MonitoredDoors.FilterSoftDeleted().Where(a => a.ParentPanelId == panel.Id).FirstOrDefault(e => e.InputId == existingInput.Id);
                            if (associatedDoor != null)
                            {
                                return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.DoorContactInUse, associatedDoor.Name), new[] { nameof(newInputConfig.InputUsageVal) }));
                            }
                        }

                        existingInput.ReportEnd = newInputConfig.ReportEnd;
                        existingInput.ReportStart = newInputConfig.ReportStart;
                        existingInput.Delay = newInputConfig.Delay;
                        existingInput.DetectionTime = newInputConfig.DetectionTime;
                        existingInput.Duration = newInputConfig.Duration;
                        existingInput.Condition = newInputConfig.Condition;
                        existingInput.ConditionTarget = newInputConfig.ConditionTarget;
                        existingInput.Param1 = newInputConfig.Param1;
                        existingInput.Param2 = newInputConfig.Param2;
                        existingInput.ActionType = newInputConfig.ActionType;
                        existingInput.Target = newInputConfig.Target;
                        existingInput.DoorIndex = newInputConfig.DoorIndex;
                        existingInput.InputUsageVal = newInputConfig.InputUsageVal;
                        existingInput.IsInverted = newInputConfig.IsInverted;
                        existingInput.IsSupervised = newInputConfig.IsSupervised;
                        // A null name falls back to the index, so the input at IndexOnPanel 3
                        // becomes "Input 3".
                        existingInput.Name = newInputConfig.Name ?? $"Input {existingInput.IndexOnPanel}";

                        // An on-action that is absent or set to NoAction means none is wanted. In
                        // that case any stored action is deleted (the else-if branch) instead of
                        // being saved with NoAction.
                        if (newInputConfig.OnAction is not null && newInputConfig.OnAction.ActionType != PanelActionType.NoAction)
                        {
                            // With no stored action, a new PanelAction is attached through the
                            // navigation property and also added to the set, so it is inserted and
                            // linked to this input when changes are saved.
                            if (existingInput.OnActionId == null)
                            {
                                existingInput.OnAction = new()
                                {
                                    ActionFinishReport = newInputConfig.OnAction.ActionFinishReport,
                                    ActionOnly = newInputConfig.OnAction.ActionOnly,
                                    ActionStartReport = newInputConfig.OnAction.ActionStartReport,
                                    ActionType = newInputConfig.OnAction.ActionType,
                                    Condition = newInputConfig.OnAction.Condition,
                                    ConditionTarget = newInputConfig.OnAction.ConditionTarget,
                                    LinkedActionIndex = await GetLinkedActionIndex(newInputConfig.OnAction.LinkedActionIndex, panelId, db),
                                    Param1 = newInputConfig.OnAction.Param1,
                                    Param2 = newInputConfig.OnAction.Param2,
                                    Target = newInputConfig.OnAction.Target,
                                    ParentPanelId = panelId
                                };
                                db.PanelActions.Add(existingInput.OnAction);
                            }
                            else
                            {
                                // First assumes OnActionId points at an action of this same panel,
                                // because actionList holds only this panel's actions. It throws if
                                // the id is not in that list.
                                var existingAction = actionList.Where(a => a.Id == existingInput.OnActionId).First();
                                existingAction.ActionFinishReport = newInputConfig.OnAction.ActionFinishReport;
                                existingAction.ActionOnly = newInputConfig.OnAction.ActionOnly;
                                existingAction.ActionStartReport = newInputConfig.OnAction.ActionStartReport;
                                existingAction.ActionType = newInputConfig.OnAction.ActionType;
                                existingAction.Condition = newInputConfig.OnAction.Condition;
                                existingAction.ConditionTarget = newInputConfig.OnAction.ConditionTarget;
                                // The linked index is resolved through GetLinkedActionIndex, in
                                // the same way as for the off-action below.
                                existingAction.LinkedActionIndex = await GetLinkedActionIndex(newInputConfig.OnAction.LinkedActionIndex, panelId, db);
                                existingAction.Param1 = newInputConfig.OnAction.Param1;
                                existingAction.Param2 = newInputConfig.OnAction.Param2;
                                existingAction.Target = newInputConfig.OnAction.Target;
                                // Marking the entry Modified makes every property of the action
                                // count as changed on save, not only the ones whose values differ.
                                db.Entry(existingAction).State = EntityState.Modified;
                            }
                        }
                        else if (existingInput.OnActionId != null)
                        {
                            var existingAction = actionList.Where(a => a.Id == existingInput.OnActionId).First();
                            db.PanelActions.Remove(existingAction);
                            // The foreign key is cleared along with the removal so the input no
                            // longer points at the deleted action row.
                            existingInput.OnActionId = null;
                        }

                        // The off-action follows the same create, update or delete rules as the
                        // on-action above, using OffActionId and OffAction.
                        if (newInputConfig.OffAction is not null && newInputConfig.OffAction.ActionType != PanelActionType.NoAction)
                        {
                            if (existingInput.OffActionId == null)
                            {
                                existingInput.OffAction = new()
                                {
                                    ActionFinishReport = newInputConfig.OffAction.ActionFinishReport,
                                    ActionOnly = newInputConfig.OffAction.ActionOnly,
                                    ActionStartReport = newInputConfig.OffAction.ActionStartReport,
                                    ActionType = newInputConfig.OffAction.ActionType,
                                    Condition = newInputConfig.OffAction.Condition,
                                    ConditionTarget = newInputConfig.OffAction.ConditionTarget,
                                    LinkedActionIndex = await GetLinkedActionIndex(newInputConfig.OffAction.LinkedActionIndex, panelId, db),
                                    Param1 = newInputConfig.OffAction.Param1,
                                    Param2 = newInputConfig.OffAction.Param2,
                                    Target = newInputConfig.OffAction.Target,
                                    ParentPanelId = panelId
                                };
                                db.PanelActions.Add(existingInput.OffAction);
                            }
                            else
                            {
                                // As with the on-action, this expects OffActionId to be one of
                                // this panel's actions loaded into actionList.
                                var existingAction = actionList.Where(a => a.Id == existingInput.OffActionId).First();
                                existingAction.ActionFinishReport = newInputConfig.OffAction.ActionFinishReport;
                                existingAction.ActionOnly = newInputConfig.OffAction.ActionOnly;
                                existingAction.ActionStartReport = newInputConfig.OffAction.ActionStartReport;
                                existingAction.ActionType = newInputConfig.OffAction.ActionType;
                                existingAction.Condition = newInputConfig.OffAction.Condition;
                                existingAction.ConditionTarget = newInputConfig.OffAction.ConditionTarget;
                                existingAction.LinkedActionIndex = await GetLinkedActionIndex(newInputConfig.OffAction.LinkedActionIndex, panelId, db);
                                existingAction.Param1 = newInputConfig.OffAction.Param1;
                                existingAction.Param2 = newInputConfig.OffAction.Param2;
                                existingAction.Target = newInputConfig.OffAction.Target;
                                db.Entry(existingAction).State = EntityState.Modified;
                            }
                        }
                        else if (existingInput.OffActionId != null)
                        {
                            var existingAction = actionList.Where(a => a.Id == existingInput.OffActionId).First();
                            db.PanelActions.Remove(existingAction);
                            existingInput.OffActionId = null;
                        }

                        // A null or non-positive TimeZoneId clears the link, so sending 0 or null
                        // both leave the input with no time zone.
                        if (newInputConfig.TimeZoneId != null && newInputConfig.TimeZoneId > 0)
                        {
                            // When the requested id equals the current one, no lookup is done and
                            // the link is kept as it is.
                            if (newInputConfig.TimeZoneId != existingInput.TimeZoneId)
                            {
                                // The time zone must be visible to the session, not soft-deleted,
                                // and in the same partition as the panel. An id from another
                                // partition gives the not-found error instead of linking across
                                // partitions.
                                var inputTz = await db.InputTimeZones
                                    .FilterActorByPermission(session, Permissions.PRS_AccessObjects, Permissions.CULive | Permissions.CUDelivery | Permissions.PRS_TeamMember)
                                    .FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newInputConfig.TimeZoneId).FirstOrDefaultAsync();

                                if (inputTz is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.InputTimeZoneForInputNotFound, newInputConfig.Name), new[] { nameof(newInputConfig.TimeZoneId) }));
                                }

                                // The link is set through the navigation property to the loaded
                                // entity, not by writing TimeZoneId directly.
                                existingInput.TimeZone = inputTz;
                            }
                        }
                        else
                        {
                            existingInput.TimeZoneId = null;
                        }

                        // Holiday groups follow the same rules as time zones: null or non-positive
                        // clears the link, an unchanged id skips the lookup, and a new id must
                        // resolve inside the panel's partition.
                        if (newInputConfig.HolidayGroupId != null && newInputConfig.HolidayGroupId > 0)
                        {
                            if (newInputConfig.HolidayGroupId != existingInput.HolidayGroupId)
                            {
                                var holidayGroup = await db.HolidayDeviceGroups
                                    .FilterActorByPermission(session, Permissions.PRS_HolidayGroups, Permissions.CULive | Permissions.CUDelivery | Permissions.PRS_TeamMember)
                                    .FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newInputConfig.HolidayGroupId).FirstOrDefaultAsync();

                                if (holidayGroup is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.InputHolidayGroupForInputNotFound, newInputConfig.Name), new[] { nameof(newInputConfig.HolidayGroupId) }));
                                }

                                existingInput.HolidayGroup = holidayGroup;
                            }
                        }
                        else
                        {
                            existingInput.HolidayGroupId = null;
                        }

                        // The tracked change state of this input is checked so that an admin
                        // activity is recorded only for inputs whose values or links actually
                        // changed in this request.
                        var changes = FindChanges<PanelInputConfiguration, int>(db, existingInput.Id, a => a.Entity.Id);

                        if (changes.State != EntityState.Unchanged)
                            _adminActivityFactory.Create(db, existingInput, ActivityType.Modified);
                    }
                }

                foreach (var existingRelay in outputs)
                {
                    // Relays are matched to request entries by IndexOnPanel in the same way as
                    // inputs. Unmatched relays keep their settings and the first duplicate entry
                    // wins.
                    var newRelayConfig = request.Relays.Where(a => a.IndexOnPanel == existingRelay.IndexOnPanel).FirstOrDefault();
                    if (newRelayConfig != null)
                    {
                        existingRelay.Protected = newRelayConfig.Protected;
                        existingRelay.ResetValue = newRelayConfig.ResetValue;
                        existingRelay.IsNormallyClosed = newRelayConfig.IsNormallyClosed;
                        existingRelay.DoNotReportEvents = newRelayConfig.DoNotReportEvents;
                        existingRelay.Target = newRelayConfig.Target;
                        existingRelay.RelayUsageVal = newRelayConfig.RelayUsageVal;
                        // A null name falls back to the index, for example "Output 2" for
                        // IndexOnPanel 2.
                        existingRelay.Name = newRelayConfig.Name ?? $"Output {existingRelay.IndexOnPanel}";
                        existingRelay.DoorIndex = newRelayConfig.DoorIndex;

                        // The output time zone uses the same rules as the input one but looks in
                        // OutputTimeZones and checks the PRS_OutputTimeZones permission. A null or
                        // non-positive id clears the link.
                        if (newRelayConfig.TimeZoneId != null && newRelayConfig.TimeZoneId > 0)
                        {
                            if (newRelayConfig.TimeZoneId != existingRelay.TimeZoneId)
                            {
                                var inputTz = await db.OutputTimeZones
                                    .FilterActorByPermission(session, Permissions.PRS_OutputTimeZones, Permissions.CULive | Permissions.CUDelivery | Permissions.PRS_TeamMember)
                                    .FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newRelayConfig.TimeZoneId).FirstOrDefaultAsync();

                                if (inputTz is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.OutputTimeZoneForOutputNotFound, newRelayConfig.Name), new[] { nameof(newRelayConfig.TimeZoneId) }));
                                }

                                existingRelay.TimeZone = inputTz;
                            }
                        }
                        else
                        {
                            existingRelay.TimeZoneId = null;
                        }

                        // The relay's holiday group is resolved against the same
                        // HolidayDeviceGroups set and permission as the input's holiday group,
                        // limited to the panel's partition.
                        if (newRelayConfig.HolidayGroupId != null && newRelayConfig.HolidayGroupId > 0)
                        {
                            if (newRelayConfig.HolidayGroupId != existingRelay.HolidayGroupId)
                            {
                                var holidayGroup = await db.HolidayDeviceGroups
                                    .FilterActorByPermission(session, Permissions.PRS_HolidayGroups, Permissions.CULive | Permissions.CUDelivery | Permissions.PRS_TeamMember)
                                    .FilterSoftDeleted()
                                    .Where(a => a.PartitionId == panel.PartitionId && a.Id == newRelayConfig.HolidayGroupId).FirstOrDefaultAsync();

                                if (holidayGroup is null)
                                {
                                    return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.OutputHolidayGroupForOutputNotFound, newRelayConfig.Name), new[] { nameof(newRelayConfig.HolidayGroupId) }));
                                }

                                existingRelay.HolidayGroup = holidayGroup;
                            }
                        }
                        else
                        {
                            existingRelay.HolidayGroupId = null;
                        }

                        // As for inputs, a Modified activity is logged only when this relay's
                        // tracked state shows a change.
                        var changes = FindChanges<PanelRelayConfiguration, int>(db, existingRelay.Id, a => a.Entity.Id);

                        if (changes.State != EntityState.Unchanged)
                            _adminActivityFactory.Create(db, existingRelay, ActivityType.Modified);
                    }
                }
            }

            // PRS validation runs on the panel and the loaded input and relay lists whether or not
            // they were changed above. This includes panels that failed the PRS hardware check.
            var results = ValidatePRS(panel, inputs, outputs);

            // When this check fails, every message from ValidatePRS is returned together, and the
            // tracked changes are not saved by this method.
            if (results.Count() > 0)
            {
                return await ReturnValidationError(request, results.ToArray());
            }

            // Validate(panel) is a second, general check. When it fails, the errors are taken from
            // LastValidationResults at the end of the method.
            if (Validate(panel))
            {
                // SaveLinked saves the tracked input, relay, action and link changes and logs a
                // ModifyHardwarePanel activity. The number it returns is sent to the client as
                // Changes.
                var changeCount = await _adminActivityFactory.SaveLinked(db, panel, ActivityType.ModifyHardwarePanel);
                // After a successful save, the cached entry for this tenant under a key such as
                // "Panel::42" is dropped, so the entry stored before this update is not reused.
                _messageGenerator.ClearCacheEntry(session.TenantId, $"Panel::{panel.Id}");

                return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = panelId });
            }

            // This path is reached only when Validate returned false. It reports the results
            // Validate left in LastValidationResults.
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }
