/*
 * Handles an HTTP PUT that creates, restores or updates the card reader on one elevator and
 * rewrites the chained panel actions hanging off that reader. The elevator is loaded with its
 * reader and all six action slots, and the panel's live reader count is checked against the panel
 * model's capacity before anything changes. Plain reader properties go through the model binder
 * with uniqueness checks. Each action slot arrives as a JSON list that is mapped onto the existing
 * linked chain by reusing, adding or deleting actions. Everything is saved on one context, links
 * to newly added actions are set in a second save, and the cached reader entry is cleared.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.IO;

using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.DateHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Obsidian;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lang;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.MultiTenant.Abstract;

using LinqKit;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;

using Newtonsoft.Json;
using Microsoft.Extensions.Options;

namespace ProtectorNet.WebServices.ElevatorsService
{
    /// <summary>
    /// Callers must authenticate with one of the three listed schemes, and the whole controller is
    /// gated behind the hardware service feature flag.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey"), FeatureGate(VendorFeatureFlags.Elevators)]
    public partial class ElevatorController : SydeRo
    {
        /// <summary>
        /// Needs Configure permission on at least one partition; per-elevator permission is
        /// enforced again inside the query.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Elevator_Reader), Microsoft.AspNetCore.Mvc.HttpPut("/api/Elevators/{id}/Reader")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateElevatorReader([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            // Every add, update and remove below is tracked on this one context and written only
            // by the SaveChangesAsync calls near the end, so any early validation return discards
            // all pending changes.
            using (var context = await this.GetDb())
            {
                var session = await this.GetAdminSession();

                // Eager-loads the reader and all six action navigations so the slot switches below
                // read the current chain heads without further queries; soft-deleted sites, panels
                // and elevators and elevators outside the session's Configure partitions all
                // produce null here.
                var result = await context.Sites
                .Include("Panels.Elevators")
                .Include("Panels.Elevators.ParentPanel")
                .Include("Panels.Elevators.Reader")
                .Include("Panels.Elevators.Reader.ReaderAction")
                .Include("Panels.Elevators.Reader.ReaderTSAction0")
                .Include("Panels.Elevators.Reader.ReaderTSAction1")
                .Include("Panels.Elevators.Reader.ReaderTSAction2")
                .Include("Panels.Elevators.Reader.ReaderTSAction3")
                .Include("Panels.Elevators.Reader.ReaderTSAction4")
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Manage_Elevator_Reader)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

                //Check if the reader still exists
                if (result == null) return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound));

                // Counts live readers on live elevators of the same panel, including this
                // elevator's own reader if it is live.
                int readerCount = await context.Panels
                .Where(t => t is ElevatorPanel).Select(t => (ElevatorPanel)t)
                .SelectMany(p => p.Elevators, (p, e) => new { p, e })
                .Where(pe => pe.p.Id == result.ParentPanelId && (pe.e.DeletedOn == null) && pe.e.Reader != null && pe.e.Reader.DeletedOn == null)
                .Select(pe => pe.e.Reader)
                .CountAsync();

                // Excludes this elevator's own live reader so re-saving it is not counted against
                // the limit; with a 4-reader panel and 4 live readers including this one the count
                // drops to 3 and passes, but if this elevator has no live reader, 4 >= 4 rejects.
                if (result.Reader != null && result.Reader.DeletedOn == null) readerCount--;

                // The parent panel is cast to HardwarePanel to read its model, which supplies the
                // reader capacity used here and again for the port check near the end.
                var panelModel = await _panelModelManager.FindPanelModel(((HardwarePanel)result.ParentPanel).PanelModel);

                if (readerCount >= panelModel.NumOfReadersSupported) return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.ReaderExceedMaximumPort));

                // A new reader inherits customer and panel from the elevator; its Create activity
                // is logged before binding, so it is skipped by the Update entry below because its
                // Id is still 0.
                if (result.Reader == null)
                {
                    result.Reader = new Reader() { CustomerId = result.CustomerId, ParentPanelId = result.ParentPanelId };
                    context.Readers.Add(result.Reader);
                    _adminActivityFactory.Create(context, result.Reader, ActivityType.Added);
                }
                else
                {
                    // A soft-deleted reader row is reused instead of creating another: defaults
                    // are reset, it is undeleted and its name cleared so binding supplies a fresh
                    // one.
                    if (result.Reader.DeletedOn != null)
                    {
                        result.Reader.SetDefaults();
                        result.Reader.DeletedOn = null;
                        result.Reader.Name = null;
                    }
                }

                // The catch only records the exception; the error response is built after the try
                // block.
                Object bindingResults = null;
                int bindingStatus = 0;
                try
                {
                    // Action-slot properties are excluded because they hold JSON chains handled
                    // below; the custom checks reject an index or name already used by another
                    // reader.
                    await ModelBinder.ModelBinder.Bind(result.Reader, request.Properties.Where(a => !a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) && a.Name != "ReaderAction").ToArray(),
                        context,
                        ModelBinderCustomCheck<Reader, MainDatabaseContext>.Create(a => a.IndexOnPanel, ValidateUniqueReaderIndex),
                        ModelBinderCustomCheck<Reader, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueReaderName));

                    // Only a reader that already has a database Id gets an Update entry, which
                    // includes a restored soft-deleted reader.
                    if (result.Reader.Id != 0) _adminActivityFactory.Create(context, result.Reader, ActivityType.Updated);
                }
                catch (InvalidPropertyValidationException ex)
                {
                    bindingResults = ex;
                    bindingStatus = 1;
                }

                if (bindingStatus == 1)
                {
                    var validationResult = ((InvalidPropertyValidationException)bindingResults).ValidationResult;
                    return await BaseController.ReturnValidationError(request, validationResult);
                }

                bindingResults = null;

                // Maps a chain predecessor to a newly added action whose Id does not exist until
                // the first save, so the link is set afterwards.
                Dictionary<PanelAction, PanelAction> relations = new Dictionary<PanelAction, PanelAction>();

                // All actions of the panel are loaded so chains can be followed by
                // LinkedActionIndex without a query per step.
                var connectedActions = await context.PanelActions.Where(a => a.ParentPanelId == result.ParentPanelId).ToListAsync();

                if (result.ParentPanel is ElevatorPanel)
                {
                    // Each matching property holds an ordered JSON array of actions that becomes
                    // the new chain for that slot.
                    foreach (PatchPropertyUpdate item in request.Properties.Where(a => a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) || a.Name == "ReaderAction"))
                    {
                        // A null or empty value skips the slot entirely, leaving its existing
                        // chain untouched; an empty array "[]" instead clears it below.
                        if (item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()))
                        {
                            var value = JsonConvert.DeserializeObject<List<PanelAction>>(item.Value.ToString());

                            // The filter above matches prefixes case-insensitively, but only these
                            // exact names map to a slot, so something like "ReaderTSAction5"
                            // reaches the default arm and throws.
                            var existing = item.Name.ToLower() switch
                            {
                                "readeraction" => result.Reader.ReaderAction,
                                "readertsaction0" => result.Reader.ReaderTSAction0,
                                "readertsaction1" => result.Reader.ReaderTSAction1,
                                "readertsaction2" => result.Reader.ReaderTSAction2,
                                "readertsaction3" => result.Reader.ReaderTSAction3,
                                "readertsaction4" => result.Reader.ReaderTSAction4,
                                _ => throw new NotImplementedException("Reader action not found"),
                            };

                            var action = existing;

                            // Collects the current chain in order: the head, then each action
                            // reached through LinkedActionIndex, stopping at a null link or an Id
                            // not among the panel's actions.
                            List<PanelAction> connected = new List<PanelAction>();
                            if (action != null)
                            {
                                connected.Add(action);
                                if (action.LinkedActionIndex != null)
                                {
                                    var active = action;

                                    while (active.LinkedActionIndex != null)
                                    {
                                        active = connectedActions.FirstOrDefault(a => a.Id == active.LinkedActionIndex);
                                        if (active == null)
                                        {
                                            break;
                                        }

                                        connected.Add(active);
                                    }
                                }
                            }

                            // Holds the last action placed in the new chain so the next one can be
                            // linked to it.
                            PanelAction pre = null;
                            if (value.Count > 0)
                            {
                                if (action == null)
                                {
                                    // With no existing head, the first list element becomes a new
                                    // action attached straight to the slot, so it is saved with
                                    // the reader.
                                    pre = new PanelAction() { ParentPanelId = result.ParentPanelId };
                                    pre.Update(value.FirstOrDefault());
                                    value.RemoveAt(0);

                                    switch (item.Name.ToLower())
                                    {
                                        case "readeraction":
                                            result.Reader.ReaderAction = pre;
                                            break;
                                        case "readertsaction0":
                                            result.Reader.ReaderTSAction0 = pre;
                                            break;
                                        case "readertsaction1":
                                            result.Reader.ReaderTSAction1 = pre;
                                            break;
                                        case "readertsaction2":
                                            result.Reader.ReaderTSAction2 = pre;
                                            break;
                                        case "readertsaction3":
                                            result.Reader.ReaderTSAction3 = pre;
                                            break;
                                        case "readertsaction4":
                                            result.Reader.ReaderTSAction4 = pre;
                                            break;
                                    }
                                }
                                else
                                {
                                    //The first action of the list is build on exists action
                                    pre = action;
                                    // The existing head is updated in place and removed from
                                    // connected so it is not deleted at the end.
                                    action.Update(value.FirstOrDefault());
                                    value.RemoveAt(0);
                                    connected.Remove(action);

                                    context.Entry<PanelAction>(action).State = EntityState.Modified;
                                }

                                // Remaining elements reuse old chain actions in order and add new
                                // ones only when the old chain runs out; for an old chain A→B and
                                // three elements, A takes element 0, B takes element 1 and A links
                                // to B's Id, and a new C takes element 2 with B→C recorded in
                                // relations.
                                foreach (var item2 in value)
                                {
                                    PanelAction curr = connected.FirstOrDefault();
                                    if (curr != null)
                                    {
                                        connected.RemoveAt(0);
                                        curr.Update(item2);
                                        context.Entry<PanelAction>(curr).State = EntityState.Modified;
                                        // Reused actions already have Ids, so the predecessor can
                                        // be linked immediately.
                                        if (pre != null) pre.LinkedActionIndex = curr.Id;
                                        pre = curr;
                                    }
                                    else
                                    {
                                        var newAction = new PanelAction() { ParentPanelId = result.ParentPanelId };
                                        newAction.Update(item2);
                                        context.PanelActions.Add(newAction);

                                        if (pre != null) relations.Add(pre, newAction);
                                        pre = newAction;
                                    }
                                }
                            }
                            else if (action != null)
                            {
                                context.PanelActions.Remove(action);
                                switch (item.Name.ToLower())
                                {
                                    case "readeraction":
                                        result.Reader.ReaderAction = default;
                                        break;
                                    case "readertsaction0":
                                        result.Reader.ReaderTSAction0 = default;
                                        break;
                                    case "readertsaction1":
                                        result.Reader.ReaderTSAction1 = default;
                                        break;
                                    case "readertsaction2":
                                        result.Reader.ReaderTSAction2 = default;
                                        break;
                                    case "readertsaction3":
                                        result.Reader.ReaderTSAction3 = default;
                                        break;
                                    case "readertsaction4":
                                        result.Reader.ReaderTSAction4 = default;
                                        break;
                                }
                            }

                            // Whatever of the old chain was not reused is deleted, so a shorter
                            // list shrinks the chain; with A→B and one element, B is removed here.
                            foreach (var item2 in connected)
                            {
                                context.PanelActions.Remove(item2);
                            }
                        }
                    }
                }

                // Runs after binding so a newly supplied IndexOnPanel is checked; ports are
                // zero-based, so with 4 supported readers an index of 3 passes and 4 is rejected.
                if (result.Reader.IndexOnPanel >= panelModel.NumOfReadersSupported)
                {
                    bindingResults = new ValidationResult(Validation.ReaderExceedMaximumPort, new[] { "IndexOnPanel" });
                    return await BaseController.ReturnValidationError(request, (ValidationResult)bindingResults);
                }

                // When Validate fails, LastValidationResults supplies the errors and nothing is
                // saved.
                if (Validate(result))
                {
                    // The first save assigns Ids to the new reader and new actions; only this
                    // save's change count is returned.
                    var changes = await context.SaveChangesAsync();


                    // Links to actions created in this request can only be written now that those
                    // actions have Ids, so a second save follows.
                    if (relations.Count > 0)
                    {
                        foreach (var item in relations)
                        {
                            item.Key.LinkedActionIndex = item.Value.Id;
                            context.Entry(item.Key).State = EntityState.Modified;
                        }
                        await context.SaveChangesAsync();
                    }

                    // Cleared after saving so a newly created reader's key uses its real Id.
                    _panelDataManager.ClearCacheEntry(session.TenantId, $"Reader::{result.Reader.Id}");

                    // The returned Id is the elevator's route id, not the reader's.
                    return new OkObjectResult(new GenericUpdateResponse { Id = id, Changes = changes });
                }
                else
                {
                    return await BaseController.ReturnValidationError(request, LastValidationResults.ToArray());
                }
            }
        }
    }
}
