/*
 * Handles a POST that updates one door's inside or outside reader, picking the side by whether the
 * request path ends in "InsideReader". It loads the door through its site and panel with both
 * readers' action rows eager-loaded, filtered by soft deletion and the admin session's Modify
 * permission, then creates, revives or reuses the chosen reader. Request properties are split
 * three ways: "Area" sets the door's area for that side, action properties are handled by hand,
 * and the rest go through the model binder with index and name uniqueness checks. Depending on the
 * panel type, the reader keeps validated special action codes or has its panel action rows
 * created, updated or removed from JSON values. Any failed check returns a validation error before
 * the single SaveChangesAsync, after which the reader's message cache entry is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Config.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Controllers.Gen1.ViewModels;
using ProtectorNet.WebAPI.Common.ViewModels;
using System.Linq.Expressions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.DTOs;
using Newtonsoft.Json;
using ProtectorNet.WebAPI.Common.PolicyRequirements;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.PolicyRequirements.Readers;
using ProtectorNet.WebAPI.Common.PolicyRequirements.Doors;
using ProtectorNet.ModelBinder;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.DependenciesBasic;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Updates a door including adding or updating its inside or outside reader
        /// </summary>
        /// <param name="id">Id of the door</param>
        /// <param name="request">Request object containing information for the door and the associated reader</param>
        /// <returns>A response with the number of changes and the door id</returns>
        [Authorize(UpdatePolicy.PolicyName)]
        public async Task<ActionResult<GenericUpdateResponse>> Post(int id, [FromBody] GenericUpdateRequest request)
        {
            // One context serves every query, the change tracking and the final save, so entities
            // loaded here are the ones written back at the end.
            var db = await GetDb();
            // Any path ending in "InsideReader", compared without case under the current culture,
            // targets the inside reader; every other path targets the outside reader. For example
            // ".../InsideReader" gives true and ".../OutsideReader" gives false.
            var portWasChanged = Request.Path.Value.EndsWith("InsideReader", StringComparison.CurrentCultureIgnoreCase);


            #region Validate and get door
            // The session drives the permission filters below and supplies the tenant id used when
            // the cache entry is cleared after saving.
            var session = await GetAdminSession();
            // Every action navigation of both readers is eager-loaded so the action handling
            // further down can change or remove those rows without further loading. Soft-deleted
            // sites, panels and doors are dropped, only doors of DoorPanel panels are considered,
            // and only doors the session may Modify remain.
            var door = await db.Sites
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
                .SelectMany(a => a.Panels).FilterSoftDeleted()
                .Where(a => a is DoorPanel).Select(a => (DoorPanel)a).SelectMany(a => a.Doors)
                .Where(a => a is Door).Select(a => (Door)a)
                .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Modify)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            // A missing door, a soft-deleted door and a door the session may not modify all give
            // the same DoorNotFound error.
            if (door == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound));
            #endregion

            // Collects the door's own reader ids so the count below covers only the panel's other
            // readers.
            var existingIds = new List<int>();
            if (door.InsideReaderId.HasValue)
                existingIds.Add(door.InsideReaderId.Value);
            if (door.OutsideReaderId.HasValue)
                existingIds.Add(door.OutsideReaderId.Value);
            // Example: the panel holds readers 10, 11 and 12 while the door uses 10 inside and 11
            // outside, so only 12 is counted and readersCount is 1.
            var readersCount = door.ParentPanel.Readers.Where(x => !existingIds.Contains(x.Id)).Count();
            // When the ODM() check passes and integrated motion is on, any other reader on the
            // panel blocks the update, whichever side is being edited.
            if (door.ParentPanel.Is<HardwarePanel>().ODM() && door.ParentPanel is DoorPanel doorPanel && doorPanel.IntegratedMotionEnabled && readersCount >= 1)
                return await ReturnValidationError(request, new ValidationResult(Validation.SingleReaderWithMotion));

            // Picks the reader on the side chosen from the path.
            var reader = portWasChanged ? door.InsideReader : door.OutsideReader;
            if (reader == null)
            {
                // A new reader takes the door's customer and parent panel. Its Id stays 0 until
                // the save, which is why the Modified activity further down is skipped for it.
                reader = new Reader() { CustomerId = door.CustomerId, ParentPanelId = door.ParentPanelId };
                // Adding it to the context makes SaveChangesAsync insert it together with the
                // door's new link.
                db.Readers.Add(reader);
                // Records an admin activity for the new reader, called here without an activity
                // type.
                _adminActivityFactory.Create(db, reader);
                // Linking through the navigation lets the save fill in the door's reader foreign
                // key.
                if (portWasChanged)
                    door.InsideReader = reader;
                else
                    door.OutsideReader = reader;
            }
            else if (reader.DeletedOn != null)
            {
                // A soft-deleted reader is revived with defaults first, so its settings from
                // before the deletion do not come back; the request's values are bound on top
                // afterwards.
                reader.SetDefaults();
                reader.DeletedOn = null;
            }

            // Area number 0 of the reader's site is the fallback used when the request sends an
            // "Area" property with a null value.
            var area = await db.Areas.Where(a => a.SiteId == reader.ParentPanel.SiteId && a.AreaNumber == 0).FirstOrDefaultAsync();


            // Only InvalidPropertyValidationException is turned into a validation response; other
            // exceptions leave the method.
            try
            {
                #region Read properties
                // "Area" is applied to the door, not the reader: absent leaves the area as it is,
                // null picks area 0, an integer picks that area after a permission check, anything
                // else fails.
                var readerProperty = request.Properties.Where(a => a.Name == "Area").FirstOrDefault();
                if (readerProperty != null)
                {
                    if (readerProperty.Value == null)
                    {
                        // The chosen path decides whether the inside or outside area id of the
                        // door is set.
                        if (portWasChanged) door.InsideAreaId = area.Id;
                        else door.OutsideAreaId = area.Id;
                    }
                    else
                    {
                        int areaId;
                        // The value is parsed from its string form, so "7" and 7 both give area 7,
                        // while "abc" fails with AreaNotFound.
                        if (int.TryParse(readerProperty.Value.ToString(), out areaId))
                        {
                            #region Validate Area
                            // The area must belong to a site that passes FilterActorByPermission
                            // with the View|Assign and View|Modify flags and must not be
                            // soft-deleted; otherwise the lookup yields null.
                            var areaEntity = await db.Sites
                                .FilterActorByPermission(session, Permissions.View | Permissions.Assign, Permissions.View | Permissions.Modify)
                                .SelectMany(e => e.Areas).FilterSoftDeleted()
                                .FirstOrDefaultAsync(a => a.Id == areaId);
                            // The error is tied to the "Area" property so it can be shown against
                            // that field.
                            if (areaEntity == null)
                                return await ReturnValidationError(request, new ValidationResult(Validation.AreaNotFound, new[] { "Area" }));
                            #endregion
                            // Stores the verified id, not the raw request value.
                            if (portWasChanged) door.InsideAreaId = areaEntity.Id;
                            else door.OutsideAreaId = areaEntity.Id;
                        }
                        else
                            return await ReturnValidationError(request, new ValidationResult(Validation.AreaNotFound, new[] { "Area" }));
                    }
                }

                // Binds every property except "Area" and the action properties, which are handled
                // separately. The two custom checks reject an IndexOnPanel or Name that clashes
                // with another reader; failures arrive as InvalidPropertyValidationException.
                await reader.Bind
                (
                    request.Properties.Where(a => a.Name != "Area" && !a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) && a.Name != "ReaderAction").ToArray(),
                    db,
                    ModelBinderCustomCheck<Reader, MainDatabaseContext>.Create(a => a.IndexOnPanel, ValidateUniqueReaderIndex),
                    ModelBinderCustomCheck<Reader, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueReaderName)
                );

                // Runs the index check on the final reader whether or not the request carried
                // IndexOnPanel, which covers new and revived readers that got their index from
                // defaults.
                await ValidateUniqueReaderIndex(db, reader);
                // Only readers that already existed get a Modified activity; a reader created
                // above still has Id 0 here.
                if (reader.Id != 0)
                    _adminActivityFactory.Create(db, reader, ActivityType.Modified);
                #endregion
            }
            catch (InvalidPropertyValidationException ex)
            {
                // Returns the binder's own validation result, which keeps the property name that
                // failed.
                return await ReturnValidationError(request, ex.ValidationResult);
            }

            // panelModel is only used below to keep all five special action codes when the keypad
            // is disabled.
            var panelModel = door.ParentPanel.Is<HardwarePanel>().Aperio();
            #region Handle Reader Actions
            // Panels that fail the PRS() check use special action codes on the reader; panels that
            // pass it use PanelAction rows, handled in the else branch.
            if (door.ParentPanel.IsNot<HardwarePanel>().PRS())
            {
                // With triple swipe off, all five codes are cleared whatever the request sent, and
                // no validation is needed.
                if (!reader.TripleSwipeEnabled)
                {
                    reader.SpecialActionCode0 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode1 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode2 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode3 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode4 = ReaderSpecialActionCode.Unset;
                    
                }
                else if (!reader.KeypadEnabled && !panelModel)
                {
                    // Triple swipe on but keypad off and panelModel false keeps only code 0; codes
                    // 1 to 4 are cleared before code 0 is checked.
                    reader.SpecialActionCode1 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode2 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode3 = ReaderSpecialActionCode.Unset;
                    reader.SpecialActionCode4 = ReaderSpecialActionCode.Unset;

                    // The validator returns ValidationResult.Success when the listed codes are
                    // acceptable; any other result is sent back as the error.
                    ValidationResult validationResult = await ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode0);
                    if (validationResult != ValidationResult.Success)
                        return await ReturnValidationError(request, validationResult);
                }
                else
                {
                    // Keypad on, or panelModel true, keeps and validates all five codes together.
                    ValidationResult validationResult = await ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode0, a => a.SpecialActionCode1, a => a.SpecialActionCode2, a => a.SpecialActionCode3, a => a.SpecialActionCode4);
                    if (validationResult != ValidationResult.Success)
                        return await ReturnValidationError(request, validationResult);
                }
            }
            else
            {
                // Codes are cleared for these panels because their actions are stored as
                // PanelAction rows instead.
                reader.SpecialActionCode0 = ReaderSpecialActionCode.Unset;
                reader.SpecialActionCode1 = ReaderSpecialActionCode.Unset;
                reader.SpecialActionCode2 = ReaderSpecialActionCode.Unset;
                reader.SpecialActionCode3 = ReaderSpecialActionCode.Unset;
                reader.SpecialActionCode4 = ReaderSpecialActionCode.Unset;

                // The name filter is case-insensitive but the branches below compare exact names,
                // so a name like "readertsaction0" is read but matches no branch and changes
                // nothing.
                foreach (var readerPropertyUpdate in request.Properties.Where(a => a.Name.StartsWith("ReaderTSAction", StringComparison.CurrentCultureIgnoreCase) || a.Name == "ReaderAction"))
                {
                    // A null or empty value leaves that action slot unchanged.
                    if (readerPropertyUpdate.Value != null && !string.IsNullOrEmpty(readerPropertyUpdate.Value.ToString()))
                    {
                        // The value must be a JSON PanelAction; a malformed value throws here,
                        // outside the try block above.
                        var panelAction = JsonConvert.DeserializeObject<PanelAction>(readerPropertyUpdate.Value.ToString());
                        if (readerPropertyUpdate.Name == "ReaderAction")
                        {
                            // NoAction with an existing row deletes the row and clears the
                            // reader's foreign key; NoAction with no row does nothing.
                            if (panelAction.ActionType == PanelActionCode.NoAction && reader.ReaderAction != null)
                            {
                                db.PanelActions.Remove(reader.ReaderAction);
                                // Clearing the id as well as removing the row keeps the reader
                                // from pointing at a deleted action when the save runs.
                                reader.ReaderActionId = null;
                            }
                            else if (panelAction.ActionType != PanelActionCode.NoAction)
                            {
                                // A missing row is created on the door's panel and added to the
                                // context, so the save inserts it and links it to the reader.
                                if (reader.ReaderAction == null)
                                {
                                    reader.ReaderAction = new PanelAction();
                                    reader.ReaderAction.ParentPanelId = door.ParentPanelId;
                                    db.PanelActions.Add(reader.ReaderAction);
                                }
                                // Fields are copied onto the tracked row rather than replacing it,
                                // so an existing row keeps its Id and ParentPanelId.
                                reader.ReaderAction.ActionFinishReport = panelAction.ActionFinishReport;
                                reader.ReaderAction.ActionOnly = panelAction.ActionOnly;
                                reader.ReaderAction.ActionStartReport = panelAction.ActionStartReport;
                                reader.ReaderAction.ActionType = panelAction.ActionType;
                                reader.ReaderAction.Condition = panelAction.Condition;
                                reader.ReaderAction.ConditionTarget = panelAction.ConditionTarget;
                                reader.ReaderAction.LinkedActionIndex = panelAction.LinkedActionIndex;
                                reader.ReaderAction.Param1 = panelAction.Param1;
                                reader.ReaderAction.Param2 = panelAction.Param2;
                                reader.ReaderAction.Target = panelAction.Target;
                            }
                        }
                        else if (readerPropertyUpdate.Name == "ReaderTSAction0")
                        {
                            // Slot 0 follows the same rules as ReaderAction: delete on NoAction,
                            // otherwise create if missing and copy the fields.
                            if (panelAction.ActionType == PanelActionCode.NoAction && reader.ReaderTSAction0 != null)
                            {
                                db.PanelActions.Remove(reader.ReaderTSAction0);
                                reader.ReaderTSAction0Id = null;
                            }
                            else if (panelAction.ActionType != PanelActionCode.NoAction)
                            {
                                if (reader.ReaderTSAction0 == null)
                                {
                                    reader.ReaderTSAction0 = new PanelAction();
                                    reader.ReaderTSAction0.ParentPanelId = door.ParentPanelId;
                                    db.PanelActions.Add(reader.ReaderTSAction0);
                                }

                                reader.ReaderTSAction0.ActionFinishReport = panelAction.ActionFinishReport;
                                reader.ReaderTSAction0.ActionOnly = panelAction.ActionOnly;
                                reader.ReaderTSAction0.ActionStartReport = panelAction.ActionStartReport;
                                reader.ReaderTSAction0.ActionType = panelAction.ActionType;
                                reader.ReaderTSAction0.Condition = panelAction.Condition;
                                reader.ReaderTSAction0.ConditionTarget = panelAction.ConditionTarget;
                                reader.ReaderTSAction0.LinkedActionIndex = panelAction.LinkedActionIndex;
                                reader.ReaderTSAction0.Param1 = panelAction.Param1;
                                reader.ReaderTSAction0.Param2 = panelAction.Param2;
                                reader.ReaderTSAction0.Target = panelAction.Target;
                            }
                        }
                        else if (readerPropertyUpdate.Name == "ReaderTSAction1")
                        {
                            // Slot 1, handled by the same pattern.
                            if (panelAction.ActionType == PanelActionCode.NoAction && reader.ReaderTSAction1 != null)
                            {
                                db.PanelActions.Remove(reader.ReaderTSAction1);
                                reader.ReaderTSAction1Id = null;
                            }
                            else if (panelAction.ActionType != PanelActionCode.NoAction)
                            {
                                if (reader.ReaderTSAction1 == null)
                                {
                                    reader.ReaderTSAction1 = new PanelAction();
                                    reader.ReaderTSAction1.ParentPanelId = door.ParentPanelId;
                                    db.PanelActions.Add(reader.ReaderTSAction1);
                                }

                                reader.ReaderTSAction1.ActionFinishReport = panelAction.ActionFinishReport;
                                reader.ReaderTSAction1.ActionOnly = panelAction.ActionOnly;
                                reader.ReaderTSAction1.ActionStartReport = panelAction.ActionStartReport;
                                reader.ReaderTSAction1.ActionType = panelAction.ActionType;
                                reader.ReaderTSAction1.Condition = panelAction.Condition;
                                reader.ReaderTSAction1.ConditionTarget = panelAction.ConditionTarget;
                                reader.ReaderTSAction1.LinkedActionIndex = panelAction.LinkedActionIndex;
                                reader.ReaderTSAction1.Param1 = panelAction.Param1;
                                reader.ReaderTSAction1.Param2 = panelAction.Param2;
                                reader.ReaderTSAction1.Target = panelAction.Target;
                            }
                        }
                        else if (readerPropertyUpdate.Name == "ReaderTSAction2")
                        {
                            // Slot 2, handled by the same pattern.
                            if (panelAction.ActionType == PanelActionCode.NoAction && reader.ReaderTSAction2 != null)
                            {
                                db.PanelActions.Remove(reader.ReaderTSAction2);
                                reader.ReaderTSAction2Id = null;
                            }
                            else if (panelAction.ActionType != PanelActionCode.NoAction)
                            {
                                if (reader.ReaderTSAction2 == null)
                                {
                                    reader.ReaderTSAction2 = new PanelAction();
                                    reader.ReaderTSAction2.ParentPanelId = door.ParentPanelId;
                                    db.PanelActions.Add(reader.ReaderTSAction2);
                                }

                                reader.ReaderTSAction2.ActionFinishReport = panelAction.ActionFinishReport;
                                reader.ReaderTSAction2.ActionOnly = panelAction.ActionOnly;
                                reader.ReaderTSAction2.ActionStartReport = panelAction.ActionStartReport;
                                reader.ReaderTSAction2.ActionType = panelAction.ActionType;
                                reader.ReaderTSAction2.Condition = panelAction.Condition;
                                reader.ReaderTSAction2.ConditionTarget = panelAction.ConditionTarget;
                                reader.ReaderTSAction2.LinkedActionIndex = panelAction.LinkedActionIndex;
                                reader.ReaderTSAction2.Param1 = panelAction.Param1;
                                reader.ReaderTSAction2.Param2 = panelAction.Param2;
                                reader.ReaderTSAction2.Target = panelAction.Target;
                            }
                        }
                        else if (readerPropertyUpdate.Name == "ReaderTSAction3")
                        {
                            // Slot 3, handled by the same pattern.
                            if (panelAction.ActionType == PanelActionCode.NoAction && reader.ReaderTSAction3 != null)
                            {
                                db.PanelActions.Remove(reader.ReaderTSAction3);
                                reader.ReaderTSAction3Id = null;
                            }
                            else if (panelAction.ActionType != PanelActionCode.NoAction)
                            {
                                if (reader.ReaderTSAction3 == null)
                                {
                                    reader.ReaderTSAction3 = new PanelAction();
                                    reader.ReaderTSAction3.ParentPanelId = door.ParentPanelId;
                                    db.PanelActions.Add(reader.ReaderTSAction3);
                                }

                                reader.ReaderTSAction3.ActionFinishReport = panelAction.ActionFinishReport;
                                reader.ReaderTSAction3.ActionOnly = panelAction.ActionOnly;
                                reader.ReaderTSAction3.ActionStartReport = panelAction.ActionStartReport;
                                reader.ReaderTSAction3.ActionType = panelAction.ActionType;
                                reader.ReaderTSAction3.Condition = panelAction.Condition;
                                reader.ReaderTSAction3.ConditionTarget = panelAction.ConditionTarget;
                                reader.ReaderTSAction3.LinkedActionIndex = panelAction.LinkedActionIndex;
                                reader.ReaderTSAction3.Param1 = panelAction.Param1;
                                reader.ReaderTSAction3.Param2 = panelAction.Param2;
                                reader.ReaderTSAction3.Target = panelAction.Target;
                            }
                        }
                        else if (readerPropertyUpdate.Name == "ReaderTSAction4")
                        {
                            // Slot 4, handled by the same pattern.
                            if (panelAction.ActionType == PanelActionCode.NoAction && reader.ReaderTSAction4 != null)
                            {
                                db.PanelActions.Remove(reader.ReaderTSAction4);
                                reader.ReaderTSAction4Id = null;
                            }
                            else if (panelAction.ActionType != PanelActionCode.NoAction)
                            {
                                if (reader.ReaderTSAction4 == null)
                                {
                                    reader.ReaderTSAction4 = new PanelAction();
                                    reader.ReaderTSAction4.ParentPanelId = door.ParentPanelId;
                                    db.PanelActions.Add(reader.ReaderTSAction4);
                                }

                                reader.ReaderTSAction4.ActionFinishReport = panelAction.ActionFinishReport;
                                reader.ReaderTSAction4.ActionOnly = panelAction.ActionOnly;
                                reader.ReaderTSAction4.ActionStartReport = panelAction.ActionStartReport;
                                reader.ReaderTSAction4.ActionType = panelAction.ActionType;
                                reader.ReaderTSAction4.Condition = panelAction.Condition;
                                reader.ReaderTSAction4.ConditionTarget = panelAction.ConditionTarget;
                                reader.ReaderTSAction4.LinkedActionIndex = panelAction.LinkedActionIndex;
                                reader.ReaderTSAction4.Param1 = panelAction.Param1;
                                reader.ReaderTSAction4.Param2 = panelAction.Param2;
                                reader.ReaderTSAction4.Target = panelAction.Target;
                            }
                        }
                    }
                }

                // Looks up the panel model's limits; this port check runs only in this branch.
                var panelModelData = await _panelModelManager.FindPanelModel(door.ParentPanel.PanelModel);
                // The comparison is strict: with 2 readers supported, index 2 passes and index 3
                // fails. The error is tied to "InsideReaderIndexOnPanel" whichever side was
                // edited.
                if (reader.IndexOnPanel > panelModelData.NumOfReadersSupported)
                    return await ReturnValidationError(request, new ValidationResult(Validation.ReaderPortsExceeded, new[] { "InsideReaderIndexOnPanel" }));
            }
            #endregion


            // Validate checks the door; on failure the collected LastValidationResults are
            // returned. This method writes nothing to the database before this point.
            if (Validate(door))
            {
                // One save commits the reader, the door's area and reader links, the action rows
                // and the activities together; changes is the number of rows affected.
                var changes = await db.SaveChangesAsync();
                // The cache key uses reader.Id read after the save, so a newly inserted reader's
                // generated id is the one cleared.
                _messageGenerator.ClearCacheEntry(session.TenantId, "Reader::" + reader.Id);
                // The response echoes the door id, not the reader id.
                return new OkObjectResult(new GenericUpdateResponse() { Changes = changes, Id = id });
            }
            else { return await ReturnValidationError(request, LastValidationResults.ToArray()); }
        }
    }
}
