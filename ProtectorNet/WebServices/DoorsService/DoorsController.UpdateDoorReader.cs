/*
 * Updates one side's card reader on a door, where the side is chosen by whether the request path
 * ends in InsideReader. The door is loaded with both readers, their action chains and its parent
 * panel, filtered by the caller's device permissions. The method then checks the panel's motion
 * and reader limits and creates or revives the reader. Next it applies the area and the other
 * reader properties, then either validates special action codes or rewrites the linked PanelAction
 * chains, depending on the panel check. Nothing is written until the door passes Validate, so
 * every earlier error return leaves the tracked changes unsaved when the context is disposed. A
 * second save runs when new actions were appended to a chain, because their Ids are only known
 * after the first save.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lang;
using ValidationResources = ProtectorNet.Lang.Validation;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.ACE;

namespace ProtectorNet.WebServices.DoorsService
{
	/// <summary>
	/// Any one of the three listed authentication schemes admits a caller; the per-partition
	/// permission check on the action is applied separately.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Both routes bind to this one action, and the path suffix picks which reader of the door
        /// is edited.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Readers)]
        [HttpPut("/api/Doors/{id}/InsideReader")]
        [HttpPut("/api/Doors/{id}/OutsideReader")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorsReader([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using MainDatabaseContext dbContext = await GetDb();
            // The test ignores case, and any path that does not end in InsideReader is treated as
            // the outside reader.
            bool isInside = Request.Path.Value.EndsWith("InsideReader", StringComparison.CurrentCultureIgnoreCase);
            HCCustomSession session = await GetAdminSession();
            // Both readers' ReaderAction and ReaderTSAction0 to 4 are eagerly included so the
            // chain handling below can read the existing root actions from the loaded graph.
            // Soft-deleted sites, panels and doors are dropped, and only doors under a DoorPanel
            // are considered.
            Door result = await PermissionQueryableHelpers.FilterDevicesByPermission<Door, HardwarePanel>(dbContext.Sites
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.InsideReader)
                .ThenInclude(a => a.ReaderAction)
				.Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.InsideReader)
                .ThenInclude(a => a.ReaderTSAction0)
				.Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.InsideReader)
                .ThenInclude(a => a.ReaderTSAction1)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.InsideReader)
                .ThenInclude(a => a.ReaderTSAction2)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.InsideReader)
                .ThenInclude(a => a.ReaderTSAction3)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.InsideReader)
                .ThenInclude(a => a.ReaderTSAction4)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.OutsideReader)
                .ThenInclude(a => a.ReaderAction)
				.Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.OutsideReader)
                .ThenInclude(a => a.ReaderTSAction0)
				.Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.OutsideReader)
                .ThenInclude(a => a.ReaderTSAction1)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.OutsideReader)
                .ThenInclude(a => a.ReaderTSAction2)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.OutsideReader)
                .ThenInclude(a => a.ReaderTSAction3)
                .Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.OutsideReader)
                .ThenInclude(a => a.ReaderTSAction4)
				.Include(a => a.Panels)
                .ThenInclude(a => a.Doors)
                .ThenInclude(a => a.ParentPanel)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .Select(a => (DoorPanel)a)
                .SelectMany(a => a.Doors)
                .Where(t => t is Door)
                .Select(a => (Door)a), session, Permissions.Manage_Door_Readers)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);
            // A door that is missing, soft-deleted, outside a DoorPanel or outside the caller's
            // permitted partitions all produce the same DoorNotFound error.
            if (result == null) return await ReturnValidationError(request, new ValidationResult(ValidationResources.DoorNotFound));

            // Collects the Ids of this door's current readers so the count below can tell them
            // apart from other readers on the panel.
            List<int> existingIds = new List<int>();
            if (result.InsideReaderId.HasValue) existingIds.Add(result.InsideReaderId.Value);
            if (result.OutsideReaderId.HasValue) existingIds.Add(result.OutsideReaderId.Value);

            // The first clause does not depend on the reader being tested. If the panel family is
            // one of the four listed, or motion is off, every panel reader is counted. Otherwise
            // only persisted readers of this door are counted. Example: a door panel outside the
            // list, with motion on and with this door already owning one inside reader, counts 1.
            int countedReaders = result.ParentPanel.Readers.Where(a => !(!(new[] { ClearpassBoardFamily.CPR2, ClearpassBoardFamily.CPR6, ClearpassBoardFamily.CPR3, ClearpassBoardFamily.CPR4 }.Contains(result.ParentPanel.FamilyType)) && result.ParentPanel is DoorPanel && ((DoorPanel)result.ParentPanel).IntegratedMotionEnabled) || (a.Id != 0 && existingIds.Contains(a.Id))).Count();
            // On a panel matching the ODM check with integrated motion enabled, any counted reader
            // rejects the update, so such a door may not gain or keep a reader through this call.
            if (PanelModelHelpers.ODM(PanelModelHelpers.Is(result.ParentPanel)) && result.ParentPanel is DoorPanel && result.ParentPanel.IntegratedMotionEnabled && countedReaders >= 1)
            {
                return await ReturnValidationError(request, new ValidationResult(ValidationResources.SingleReaderWithMotion));
            }

            Reader selectedReader = isInside ? result.InsideReader : result.OutsideReader;
            if (selectedReader == null)
            {
                // A new reader inherits the door's customer and panel. Its Id stays 0 until the
                // save, which is why the Modified activity below is skipped for it.
                selectedReader = new Reader { CustomerId = result.CustomerId, ParentPanelId = result.ParentPanelId };
                dbContext.Readers.Add(selectedReader);
                // Logs the creation as Added; the same reader is not
                // logged again as Modified.
                _adminActivityFactory.Create<Reader>(dbContext, selectedReader, ActivityType.Added);
                // Setting the door's navigation property links the reader to this side of the
                // door.
                if (isInside) result.InsideReader = selectedReader; else result.OutsideReader = selectedReader;
            }
            else if (selectedReader.DeletedOn != null)
            {
                // A soft-deleted reader on this side is reused. SetDefaults runs before the
                // deletion mark is cleared, so its earlier settings are not carried into the
                // revived reader.
                selectedReader.SetDefaults();
                selectedReader.DeletedOn = null;
            }

            // Area number 0 of the reader's site is the fallback used when the request sends an
            // Area property with a null value.
            Area selectedArea = await dbContext.Areas.FirstOrDefaultAsync(a => a.SiteId == selectedReader.ParentPanel.SiteId && a.AreaNumber == 0);

            try
            {
                // The Area property has three cases. Absent leaves the area unchanged; a null
                // value resets it to the site's area 0; any other value must parse as an area Id.
                var areaPatch = request.Properties.Where(a => a.Name == "Area").FirstOrDefault();
                if (areaPatch != null && areaPatch.Value != null)
                {
                    int areaId;
                    if (int.TryParse(areaPatch.Value.ToString(), out areaId))
                    {
                        // The area must belong to a site the caller can read or write areas on and
                        // must not be soft-deleted, so an Id from another partition gives
                        // AreaNotFound.
                        Area area = await PermissionQueryableHelpers
                            .FilterActorByPermission(dbContext.Sites, session, Permissions.View_Sites, Permissions.Edit_Sites)
                            .SelectMany(e => e.Areas)
                            .FilterSoftDeleted()
                            .FirstOrDefaultAsync(a => a.Id == areaId);
                        if (area == null) return await ReturnValidationError(request, new ValidationResult(ValidationResources.AreaNotFound, new[] { "Area" }));
                        if (isInside) result.InsideAreaId = area.Id; else result.OutsideAreaId = area.Id;
                    }
                    else
                    {
                        // A value that is not an integer, such as "abc", is reported as
                        // AreaNotFound on the Area member rather than as a format error.
                        return await ReturnValidationError(request, new ValidationResult(ValidationResources.AreaNotFound, new[] { "Area" }));
                    }
                }
                else if (areaPatch != null)
                {
                    if (isInside) result.InsideAreaId = selectedArea.Id; else result.OutsideAreaId = selectedArea.Id;
                }

                // All remaining properties are bound onto the reader, except Area and the action
                // chains, which are handled separately. The custom checks reject an IndexOnPanel
                // or Name already used by another reader.
                await ModelBinder.ModelBinder.Bind<Reader, MainDatabaseContext>(selectedReader, request.Properties.Where(a => a.Name != "Area" &&
                        !a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) &&
                        a.Name != "ReaderAction").ToArray(), dbContext, ModelBinderCustomCheck<Reader, MainDatabaseContext>.Create(a => a.IndexOnPanel, ValidateUniqueReaderIndex),
                    ModelBinderCustomCheck<Reader, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueReaderName));
                // Runs the index check again even when the request did not send IndexOnPanel,
                // which covers a newly created or revived reader keeping its default index.
                await ValidateUniqueReaderIndex(dbContext, selectedReader, null, null);
                // A revived reader has a non-zero Id, so it is logged as Modified here.
                if (selectedReader.Id != 0) _adminActivityFactory.Create<Reader>(dbContext, selectedReader, ActivityType.Modified);
            }
            catch (InvalidPropertyValidationException ex)
            {
                // Only InvalidPropertyValidationException is turned into a validation response;
                // other exceptions from binding propagate.
                return await ReturnValidationError(request, ex.ValidationResult);
            }

            // Aperio panels keep all five special action codes even when the keypad is disabled.
            bool isAperio = PanelModelHelpers.Aperio(PanelModelHelpers.Is(result.ParentPanel));
            // Maps the previous action in a chain to a newly added action. The forward link can
            // only be set after the first save assigns the new action its Id.
            Dictionary<PanelAction, PanelAction> clones = new Dictionary<PanelAction, PanelAction>();

            //load all panel actions into memory for olny one access to the DB
            List<PanelAction> panelActions = await dbContext.PanelActions.Where(a => a.ParentPanelId == result.ParentPanelId).ToListAsync();
            // In this branch the ReaderAction and ReaderTSAction properties of the request are
            // ignored, since they were excluded from binding and are only processed in the else
            // branch. The reader port limit check below also runs only in that branch.
            if (PanelModelHelpers.PRS(PanelModelHelpers.IsNot(result.ParentPanel)))
            {
                ValidationResult validationResult = await _panelActionValidator.ValidateReaderSpecialActionCode(dbContext, selectedReader, a => a.POEReaderAction);
                if (validationResult != ValidationResult.Success)
                {
                    return await ReturnValidationError(request, validationResult);
                }
                // Without triple swipe, all five codes are forced off and nothing is validated.
                if (!selectedReader.TripleSwipeEnabled)
                {
                    selectedReader.SpecialActionCode0 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode1 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode2 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode3 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode4 = ReaderSpecialActionCode.Do_nothing;
                }
                else if (!selectedReader.KeypadEnabled && !isAperio)
                {
                    selectedReader.SpecialActionCode1 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode2 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode3 = ReaderSpecialActionCode.Do_nothing;
                    selectedReader.SpecialActionCode4 = ReaderSpecialActionCode.Do_nothing;
                    ValidationResult validationResult2 = await _panelActionValidator.ValidateReaderSpecialActionCode(dbContext, selectedReader, a => a.SpecialActionCode0);
                    if (validationResult2 != ValidationResult.Success)
                    {
                        return await ReturnValidationError(request, validationResult2);
                    }
                }
                else
                {
                    // With both triple swipe and keypad, or on Aperio, all five codes are
                    // validated together, and the first failure is returned.
                    ValidationResult validationResult3 = await _panelActionValidator.ValidateReaderSpecialActionCode(dbContext, selectedReader, a => a.SpecialActionCode0, a => a.SpecialActionCode1, a => a.SpecialActionCode2, a => a.SpecialActionCode3, a => a.SpecialActionCode4);
                    if (validationResult3 != ValidationResult.Success)
                    {
                        return await ReturnValidationError(request, validationResult3);
                    }
                }
            }
            else
            {

                // Special action codes are always disabled on this branch; reader behaviour is
                // expressed through the PanelAction chains instead.
                selectedReader.SpecialActionCode0 = ReaderSpecialActionCode.Do_nothing;
                selectedReader.SpecialActionCode1 = ReaderSpecialActionCode.Do_nothing;
                selectedReader.SpecialActionCode2 = ReaderSpecialActionCode.Do_nothing;
                selectedReader.SpecialActionCode3 = ReaderSpecialActionCode.Do_nothing;
                selectedReader.SpecialActionCode4 = ReaderSpecialActionCode.Do_nothing;
                // ReaderTSAction names match in any case, while ReaderAction must match exactly.
                // The lowercasing switch below therefore accepts both spellings of the former.
                var readerActions = request.Properties.Where(a => a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) || a.Name == "ReaderAction");
                foreach (var readerAction in readerActions)
                {
                    // A null or empty value leaves that chain untouched. Only a JSON list,
                    // possibly an empty one, changes it.
                    if (readerAction.Value != null && !string.IsNullOrEmpty(readerAction.Value.ToString()))
                    {
                        var actionChain = JsonConvert.DeserializeObject<List<PanelAction>>(readerAction.Value.ToString());
                        PanelAction trackedAction;
                        switch (readerAction.Name.ToLower())
                        {
                            case "readeraction":
                                trackedAction = selectedReader.ReaderAction;
                                break;
                            case "readertsaction0":
                                trackedAction = selectedReader.ReaderTSAction0;
                                break;
                            case "readertsaction1":
                                trackedAction = selectedReader.ReaderTSAction1;
                                break;
                            case "readertsaction2":
                                trackedAction = selectedReader.ReaderTSAction2;
                                break;
                            case "readertsaction3":
                                trackedAction = selectedReader.ReaderTSAction3;
                                break;
                            case "readertsaction4":
                                trackedAction = selectedReader.ReaderTSAction4;
                                break;
                            default:
                                // A name such as ReaderTSAction5 passes the filter above but
                                // reaches this branch, and the exception is not caught in this
                                // method.
                                throw new InvalidOperationException("Reader action not found");
                        }
                        PanelAction root = trackedAction;

                        // Holds the current chain in link order. Whatever is still in the list
                        // after the request's actions are applied is deleted as orphaned.
                        List<PanelAction> originalActions = new List<PanelAction>();
                        if (root != null)
                        {
                            // Add all linked actions to the list
                            originalActions.Add(root);
                            if (root.LinkedActionIndex != null)
                            {
                                PanelAction active = root;
                                // LinkedActionIndex holds the Id of the next action, resolved
                                // against the actions preloaded for this panel. The walk stops at
                                // the first link whose action is not found.
                                while (active.LinkedActionIndex.HasValue)
                                {
                                    active = panelActions.FirstOrDefault(a => a.Id == active.LinkedActionIndex);
                                    if (active == null)
                                    {
                                        break;
                                    }
                                    originalActions.Add(active);
                                }
                            }
                        }

                        PanelAction last = null;
                        // Existing actions are reused in chain order, and new ones are only added
                        // past the old length. Example: old chain A→B→C with request [w,x,y,z]
                        // updates A, B and C with w, x and y, adds D for z, and records C→D in
                        // clones.
                        if (actionChain.Count > 0)
                        {
                            if (trackedAction == null)
                            {
                                // The new root is not added through PanelActions. It is reached
                                // from the reader's navigation property assigned below, and it
                                // starts with no Id, so an appended follower goes through clones.
                                last = new PanelAction { ParentPanelId = result.ParentPanelId };
                                last.Update(actionChain.FirstOrDefault());
                                actionChain.RemoveAt(0);
                                switch (readerAction.Name.ToLower())
                                {
                                    case "readeraction":
                                        selectedReader.ReaderAction = last;
                                        break;
                                    case "readertsaction0":
                                        selectedReader.ReaderTSAction0 = last;
                                        break;
                                    case "readertsaction1":
                                        selectedReader.ReaderTSAction1 = last;
                                        break;
                                    case "readertsaction2":
                                        selectedReader.ReaderTSAction2 = last;
                                        break;
                                    case "readertsaction3":
                                        selectedReader.ReaderTSAction3 = last;
                                        break;
                                    case "readertsaction4":
                                        selectedReader.ReaderTSAction4 = last;
                                        break;
                                }
                            }
                            else
                            {
                                last = trackedAction;
                                trackedAction.Update(actionChain.FirstOrDefault());
                                actionChain.RemoveAt(0);
                                // Taking the root out of the orphan list keeps it from being
                                // deleted at the end.
                                originalActions.Remove(trackedAction);
                                dbContext.Entry(trackedAction).State = EntityState.Modified;
                            }
                            foreach (PanelAction requestedAction in actionChain)
                            {
                                PanelAction original = originalActions.FirstOrDefault();
                                if (original != null)
                                {
                                    originalActions.RemoveAt(0);
                                    original.Update(requestedAction);
                                    dbContext.Entry(original).State = EntityState.Modified;
                                    // A reused action already has an Id, so the link from the
                                    // previous action can be set immediately.
                                    if (last != null) last.LinkedActionIndex = original.Id;
                                    last = original;
                                }
                                else
                                {
                                    PanelAction newAction = new PanelAction { ParentPanelId = result.ParentPanelId };
                                    newAction.Update(requestedAction);
                                    dbContext.PanelActions.Add(newAction);
                                    // The new action's Id is unknown until saving, so the link
                                    // from the previous action is deferred to the second save.
                                    if (last != null) clones.Add(last, newAction);
                                    last = newAction;
                                }
                            }

                        }
                        else if (trackedAction != null)
                        {
                            // Removes the root and clears the slot. The rest of the old chain, and
                            // the root again, are still in originalActions and are removed by the
                            // orphan loop below.
                            dbContext.PanelActions.Remove(trackedAction);
                            switch (readerAction.Name.ToLower())
                            {
                                case "readeraction":
                                    selectedReader.ReaderAction = null;
                                    break;
                                case "readertsaction0":
                                    selectedReader.ReaderTSAction0 = null;
                                    break;
                                case "readertsaction1":
                                    selectedReader.ReaderTSAction1 = null;
                                    break;
                                case "readertsaction2":
                                    selectedReader.ReaderTSAction2 = null;
                                    break;
                                case "readertsaction3":
                                    selectedReader.ReaderTSAction3 = null;
                                    break;
                                case "readertsaction4":
                                    selectedReader.ReaderTSAction4 = null;
                                    break;
                            }
                        }

                        //remove all orphan actions
                        foreach (var orphan in originalActions)
                        {
                            dbContext.PanelActions.Remove(orphan);
                        }
                    }
                }
                // The panel model supplies the reader port limit used in the check below.
                IPanelModel model = await _panelModelManager.FindPanelModel(result.ParentPanel.PanelModel);

                // Ports are zero-based, so an index at or above the supported count fails. With 2
                // readers supported, index 1 passes and index 2 is rejected.
                if (selectedReader.IndexOnPanel >= model.NumOfReadersSupported)
                {
                    // The error is attached to the InsideReaderIndexOnPanel member even when the
                    // outside reader is being edited.
                    return await ReturnValidationError(request, new ValidationResult(ValidationResources.ReaderPortsExceeded, new[] { "InsideReaderIndexOnPanel" }));
                }
            }
            // Validate runs against the door. On failure nothing has been saved and the results it
            // recorded are returned.
            if (Validate(result))
            {

                // Only this first save's change count is reported in the response.
                int changes = await dbContext.SaveChangesAsync();

                //save all the clones
                if(clones.Count > 0)
                {
                    foreach (var clone in clones)
                    {
                        // By now the first save has given every added action its Id, so each
                        // recorded predecessor can point to its successor.
                        clone.Key.LinkedActionIndex = clone.Value.Id;
                        dbContext.Entry(clone.Key).State = EntityState.Modified;
                    }
                    await dbContext.SaveChangesAsync();
                }
                

                // Cleared after saving so a newly created reader's real Id forms the cache key.
                _messageGenerator.ClearCacheEntry(session.TenantId, "Reader::" + selectedReader.Id);
                // The response carries the door's Id, not the reader's.
                return new OkObjectResult(new GenericUpdateResponse() { Changes = changes, Id = id });            
            }
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
	}
}
