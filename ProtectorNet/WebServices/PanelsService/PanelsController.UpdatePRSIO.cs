/*
 * Updates the input and output settings of one panel the caller may access, then saves them as a
 * single admin update. The panel is found first, then its stored input and relay settings and
 * action rows are loaded and changed in place from the request, matched by position on the panel.
 * Each input's on-action and its chain of linked actions reuse existing rows in order, add new
 * ones and delete the rest. Links to newly added actions are set in a second save, because their
 * Ids only exist after the first. Any validation failure returns early, before anything is saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        #region UpdatePRSIO

        /// <summary>
        /// The endpoint answers with a change count and the panel Id on success, or a validation
        /// error when the panel, a schedule or a holiday group can't be found, a door still uses an
        /// input, or validation fails.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Panel_IO)]
        [HttpPut("/api/Panels/{panelId}/PRSIO")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePRSIO([FromRoute] int panelId, [FromBody] UpdatePRSIO request)
        {
            // The context is created once for the whole request and disposed in the finally block
            // on every return path, early validation errors included.
            MainDatabaseContext db = await GetDb();
            try
            {
                HCCustomSession session = await GetAdminSession();
                List<PanelAction> actions = null;

                // Panels are reached only through sites that aren't soft-deleted, and filtered by
                // the caller's permissions, so a panel the caller can't see gives the same
                // PanelNotFound error as a missing one.
                HardwarePanel result = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterActorByPermission(session, Permissions.Manage_Panel_IO).FilterSoftDeleted().Where(a => a.Id == panelId).FirstOrDefaultAsync();
                if (result == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound));
                IPanelModel panelModel = await _panelModelManager.FindPanelModel(result.PanelModel);

                // Only PRS input settings and IO relay settings are loaded, so other subtypes
                // stored for this panel are never changed here.
                List<PRSInputConfiguration> inputs = await db.InputConfigurationItems.Where(e => e.ParentPanelId == panelId).OfType<PRSInputConfiguration>().ToListAsync();
                List<IORelayConfiguration> outputs = await db.RelayConfigurationItems.Where(e => e.ParentPanelId == panelId).OfType<IORelayConfiguration>().ToListAsync();
                // Maps a parent action to a newly added linked action whose Id doesn't exist until
                // the first save; these links are set after SaveLinked.
                Dictionary<PanelAction, PanelAction> links = new Dictionary<PanelAction, PanelAction>();

                // For a panel that isn't PRS, no settings are changed and control goes straight to
                // validation.
                if (result.Is<HardwarePanel>().PRS())
                {
                    // All of the panel's action rows are loaded once, so the chain walk and the
                    // lookups below work in memory.
                    List<PanelAction> actionList = await db.PanelActions.Where(a => a.ParentPanelId == panelId).ToListAsync();
                    foreach (PRSInputConfiguration existingInput in inputs)
                    {
                        // Inputs with no match in the request keep their settings; if the request
                        // repeats an index, the first entry wins.
                        PRSInputConfiguration newInputConfig = request.Inputs.Where(a => a.IndexOnPanel == existingInput.IndexOnPanel).FirstOrDefault();
                        if (newInputConfig != null)
                        {
                            // Only when the stored usage value is 253 and the request changes it
                            // does the code look for a monitored door on this panel that uses the
                            // input, and it refuses the change while one exists.
                            if (existingInput.InputUsageVal == (int)IOInputUsage.Monitored_Door_Contact &&
                                existingInput.InputUsageVal != newInputConfig.InputUsageVal)
                            {
                                // check if there has been a door assembly configured for this input, it must be removed first.
                                MonitoredDoor associatedDoor = db.MonitoredDoors.FilterSoftDeleted().Where(a => a.ParentPanelId == result.Id).FirstOrDefault(e => e.InputId == existingInput.Id);
                                if (associatedDoor != null)
                                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.DoorContactInUse, associatedDoor.Name), new[] { "InputUsageVal" }));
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
                            // A missing name falls back to the index, so index 3 becomes "Input
                            // 3".
                            existingInput.Name = newInputConfig.Name ?? "Input " + existingInput.IndexOnPanel.ToString();

                            existingInput.SoftwareInput = newInputConfig.SoftwareInput;
                            existingInput.SoftwareInputInitValue = newInputConfig.SoftwareInputInitValue;

                            existingInput.UseLinkedInput = newInputConfig.UseLinkedInput;
                            existingInput.UseLinkedRelay = newInputConfig.UseLinkedRelay;
                            existingInput.LinkedIOIndex = newInputConfig.LinkedIOIndex;

                            List<PanelAction> inputLinkedActions = new List<PanelAction>();
                            // Walks the stored chain after the on-action by following
                            // LinkedActionIndex through the loaded actions, so that chain rows can
                            // be reused or deleted. For example A→B→C yields [B, C], and the walk
                            // stops early at an Id it can't find or at one already walked.
                            if (existingInput.OnAction != null && existingInput.OnAction.LinkedActionIndex != null)
                            {
                                PanelAction curr = existingInput.OnAction;
                                while (curr?.LinkedActionIndex != null)
                                {
                                    curr = actionList.FirstOrDefault(e => e.Id == curr.LinkedActionIndex.Value);
                                    // A chain that returns to an action already on it ends there.
                                    if (curr == null || curr == existingInput.OnAction || inputLinkedActions.Contains(curr))
                                        break;

                                    inputLinkedActions.Add(curr);
                                }
                            }

                            // first handle the creation / modification of the input-on action
                            if (newInputConfig.OnAction != null && newInputConfig.OnAction.ActionType != PanelActionCode.Do_Nothing)
                            {
                                // With no stored on-action a new row is added for this panel;
                                // otherwise the stored row is found by OnActionId and updated.
                                if (existingInput.OnActionId == null) // create new
                                {
                                    existingInput.OnAction = new PanelAction()
                                    {
                                        ParentPanelId = panelId
                                    };
                                    existingInput.OnAction.Update(newInputConfig.OnAction);
                                    db.PanelActions.Add(existingInput.OnAction);
                                }
                                else // update existing
                                {
                                    var existingAction = actionList.Where(a => a.Id == existingInput.OnActionId).First();
                                    existingAction.Update(newInputConfig.OnAction);
                                    // The row is marked Modified explicitly, so it is written even
                                    // if tracking sees no change.
                                    db.Entry(existingAction).State = EntityState.Modified;
                                }

                                // now handle the creation and updating of the linked actions.
                                if (request.LinkedActions?.TryGetValue(existingInput.Id, out actions) ?? false)
                                {
                                    // Each request entry reuses the next stored chain row in
                                    // order, or adds a new row when none are left. With stored [B,
                                    // C] and request [x, y, z], B gets x, C gets y, and a new row
                                    // gets z, with C→z kept in links.
                                    var parent = existingInput.OnAction;
                                    foreach (var linkedAction in actions)
                                    {
                                        PanelAction? existing = inputLinkedActions.FirstOrDefault();
                                        if (existing != null)
                                        {
                                            inputLinkedActions.RemoveAt(0);
                                            existing.Update(linkedAction);
                                            db.Entry(existing).State = EntityState.Modified;
                                            // A reused row already has an Id, so its parent can
                                            // point at it now.
                                            parent.LinkedActionIndex = existing.Id;
                                            parent = existing;
                                        }
                                        else
                                        {
                                            PanelAction newLink = new PanelAction()
                                            {
                                                ParentPanelId = panelId
                                            };
                                            newLink.Update(linkedAction);
                                            db.PanelActions.Add(newLink);
                                            // The parent moves forward after every step, so no
                                            // parent is ever added to links twice.
                                            links.Add(parent, newLink);
                                            parent = newLink;
                                        }
                                    }
                                }

                                // Clears the shared out variable so no list from this input
                                // carries over after the block.
                                actions = null;
                            } // if (newInputConfig.OnAction != null && newInputConfig.OnAction.ActionType != PanelActionCode.Do_Nothing)
                            else // remove the existing action
                            {
                                // Removing the on-action leaves inputLinkedActions untouched, so
                                // the loop below also deletes its whole chain.
                                if (existingInput.OnActionId != null) // remove existing
                                {
                                    var existingAction = actionList.Where(a => a.Id == existingInput.OnActionId).First();
                                    db.PanelActions.Remove(existingAction);
                                    existingInput.OnActionId = null;
                                }
                            }

                            // Deletes stored chain rows that weren't reused, such as C when the
                            // request now holds just one linked action.
                            foreach (var linked in inputLinkedActions)
                                db.PanelActions.Remove(linked);

                            // A null or non-positive schedule Id clears the input's schedule. A
                            // new Id is looked up only when it differs, and it must be a
                            // non-deleted input schedule the caller may access, in the panel's
                            // partition.
                            if (newInputConfig.TimeZoneId != null && newInputConfig.TimeZoneId > 0)
                            {
                                if (newInputConfig.TimeZoneId != existingInput.TimeZoneId)
                                {
                                    InputTimeZone inputTz = await db.InputTimeZones
                                        .FilterActorByPermission(session, Permissions.View_Input_TimeZones, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                        .Where(a => a.PartitionId == result.PartitionId && a.Id == newInputConfig.TimeZoneId)
                                        .FirstOrDefaultAsync();

                                    // Returning here skips every save in this method, so edits
                                    // made so far to tracked rows are dropped with the context.
                                    if (inputTz == null)
                                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InputTimeZoneForInputNotFound, newInputConfig.Name), new[] { "TimeZoneId" }));
                                    else
                                        existingInput.TimeZone = inputTz;
                                }
                            }
                            else
                                existingInput.TimeZoneId = null;

                            // The pattern is false for null and for values of zero or less, and
                            // then the holiday group is cleared.
                            if (newInputConfig.HolidayGroupId is > 0)
                            {
                                if (newInputConfig.HolidayGroupId != existingInput.HolidayGroupId)
                                {
                                    // As with schedules, the group must be a non-deleted holiday
                                    // group the caller may access, in the panel's own partition.
                                    HolidayIOGroup holidayGroup = await db.HolidayDeviceGroups
                                        .FilterActorByPermission(session, Permissions.View_Device_Holiday_Groups, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                        .Where(a => a.PartitionId == result.PartitionId && a.Id == newInputConfig.HolidayGroupId)
                                        .FirstOrDefaultAsync();

                                    if (holidayGroup == null)
                                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InputHolidayGroupForInputNotFound, newInputConfig.Name), new[] { "HolidayGroupId" }));
                                    else
                                        existingInput.HolidayGroup = holidayGroup;
                                }
                            }
                            else
                                existingInput.HolidayGroupId = null;

                            // An Update activity is logged for the input unless its tracked entry
                            // is in the Added state.
                            var changes = FindChanges<PanelInputConfiguration, int>(db, existingInput.Id, a => a.Entity.Id);
                            if (changes.State != EntityState.Added)
                                _adminActivityFactory.Create(db, existingInput, ActivityType.Updated);
                        } // if (newInputConfig != null)
                    } // foreach (PanelInputConfiguration existingInput in inputs)

                    // Outputs follow the same pattern as inputs but carry no actions; a missing
                    // name becomes, for example, "Output 2".
                    foreach (IORelayConfiguration existingRelay in outputs)
                    {
                        IORelayConfiguration newRelayConfig = request.Relays.Where(a => a.IndexOnPanel == existingRelay.IndexOnPanel).FirstOrDefault();
                        if (newRelayConfig != null)
                        {
                            existingRelay.Protected = newRelayConfig.Protected;
                            existingRelay.ResetValue = newRelayConfig.ResetValue;
                            existingRelay.IsNormallyClosed = newRelayConfig.IsNormallyClosed;
                            existingRelay.DoNotReportEvents = newRelayConfig.DoNotReportEvents;
                            existingRelay.Target = newRelayConfig.Target;
                            existingRelay.RelayUsageVal = newRelayConfig.RelayUsageVal;
                            existingRelay.Name = newRelayConfig.Name ?? "Output " + existingRelay.IndexOnPanel.ToString();
                            existingRelay.DoorIndex = newRelayConfig.DoorIndex;

                            // A null or non-positive schedule Id clears the output's schedule; a
                            // changed Id must name a non-deleted output schedule the caller may
                            // access, in the panel's partition.
                            if (newRelayConfig.TimeZoneId != null && newRelayConfig.TimeZoneId > 0)
                            {
                                if (newRelayConfig.TimeZoneId != existingRelay.TimeZoneId)
                                {
                                    OutputTimeZone outputTz = await db.OutputTimeZones
                                        .FilterActorByPermission(session, Permissions.View_Output_TimeZones, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                        .Where(a => a.PartitionId == result.PartitionId && a.Id == newRelayConfig.TimeZoneId)
                                        .FirstOrDefaultAsync();

                                    if (outputTz == null)
                                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OutputTimeZoneForOutputNotFound, newRelayConfig.Name), new[] { "TimeZoneId" }));
                                    else
                                        existingRelay.TimeZone = outputTz;
                                }
                            }
                            else
                                existingRelay.TimeZoneId = null;

                            // A holiday group Id that is null or non-positive clears the group; a
                            // changed one is checked against the panel's partition and
                            // permissions.
                            if (newRelayConfig.HolidayGroupId is > 0)
                            {
                                if (newRelayConfig.HolidayGroupId != existingRelay.HolidayGroupId)
                                {
                                    HolidayIOGroup holidayGroup = await db.HolidayDeviceGroups
                                        .FilterActorByPermission(session, Permissions.View_Device_Holiday_Groups, Permissions.Manage_Panel_IO).FilterSoftDeleted()
                                        .Where(a => a.PartitionId == result.PartitionId && a.Id == newRelayConfig.HolidayGroupId)
                                        .FirstOrDefaultAsync();

                                    if (holidayGroup == null)
                                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OutputHolidayGroupForOutputNotFound, newRelayConfig.Name), new[] { "HolidayGroupId" }));
                                    else
                                        existingRelay.HolidayGroup = holidayGroup;
                                }
                            }
                            else
                                existingRelay.HolidayGroupId = null;

                            // An Update activity is logged for the relay unless its tracked entry
                            // is in the Added state.
                            var changes = FindChanges<PanelRelayConfiguration, int>(db, existingRelay.Id, a => a.Entity.Id);
                            if (changes.State != EntityState.Added)
                                _adminActivityFactory.Create(db, existingRelay, ActivityType.Updated);
                        }
                    }
                }

                // Checks are run on the in-memory settings, PRS or not, and any result is returned
                // as one error response before anything is saved.
                var results = ValidatePRS(result, inputs, outputs);
                if (results.Count() > 0)
                {
                    return await ReturnValidationError(request, results.ToArray());
                }

                // Panel-level validation comes last; on failure its results are read from
                // LastValidationResults below.
                if (Validate(result))
                {
                    // SaveLinked performs the first save and gives the change count in the
                    // response; after it, newly added actions have their Ids.
                    int changeCount = await _adminActivityFactory.SaveLinked(db, result, ActivityType.UpdatedIO);
                    // The cache entry key is built from the panel Id, so panel 42 clears
                    // "Panel::42", and the panel's features are refreshed after that.
                    _messageGenerator.ClearCacheEntry(session.TenantId, "Panel::" + result.Id);
                    await _featureCache.UpdatePanelFeaturesAsync(session.TenantId, result.Id);

                    if (links.Count > 0)
                    {
                        // Each recorded parent now points at its new child's Id, for example
                        // C.LinkedActionIndex = z.Id. A parent that was itself new also has an Id
                        // by now.
                        foreach (var link in links)
                        {
                            link.Key.LinkedActionIndex = link.Value.Id;
                            db.Entry(link.Key).State = EntityState.Modified;
                        }

                        // The second save writes only these links, and its count isn't added to
                        // the change count in the response.
                        await db.SaveChangesAsync();
                    }

                    return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = panelId });
                }

                // Reached only when Validate returns false.
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
            finally
            {
                db?.Dispose();
            }
        }

        #endregion
    }
}
