/*
 * Lists every action configured on one control panel and validates panel fields. The endpoint
 * first confirms that the caller may read the panel. It then runs one query per action source:
 * inputs, per-user reader actions, reader actions and the five triple-swipe slots. It merges the
 * results, loads the actions those results chain to, and labels each chained action with the
 * source at the head of its chain. The private validators each check one incoming property value
 * against the database and return either a ValidationResult naming that property or Success.
 */
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Obsidian;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.ACE;
using ProtectorNet.NCE;

namespace ProtectorNet.WebServices.PanelsService;

public partial class PanelsController : SydeRo
{
    /// <summary>
    /// Returns the panel's actions as a GenericListResponse of PanelActionView. Each action carries
    /// the kind of object that triggers it (SourceType), that object's id and name, and for some
    /// sources a SourceDesc detail.
    /// </summary>
    [HttpGet("/api/Panels/{id}/Actions")]
    public async Task<IActionResult> QueryPanelActions([FromRoute] int id, CancellationToken ct = default)
    {
        // The queries below run one after another on this single context. Each is awaited before
        // the next starts, because one EF Core context does not allow overlapping async
        // operations.
        using var db = await GetDb();
        var session = await GetAdminSession();
        // A panel that is missing, soft-deleted or outside the session's Panels|Read permission
        // gives the same not-found error. The caller cannot tell these cases apart.
        if (!await db.Panels.FilterSoftDeleted()
                             .FilterActorByPermission(session, Permissions.View_Panels)
                             .AnyAsync(e => e.Id == id, ct))
            return ReturnNotFoundError(nameof(id), id);
        // Input actions are the OnAction of each input item on the panel. SourceDesc is left unset
        // here, while the other sources below fill it.
        var inputActions = await db.InputConfigurationItems
            .Where(e => e.ParentPanelId == id && e.OnActionId.HasValue)
            .Select(e => new PanelActionView()
            {
                Id = e.OnActionId!.Value,
                ActionType = e.OnAction!.ActionType,
                Condition = e.OnAction!.Condition,
                Target = e.OnAction.Target,
                Param1 = e.OnAction.Param1,
                Param2 = e.OnAction.Param2,
                ConditionTarget = e.OnAction.ConditionTarget,
                LinkedActionIndex = e.OnAction.LinkedActionIndex,
                ActionStartReport = e.OnAction.ActionStartReport,
                ActionFinishReport = e.OnAction.ActionFinishReport,
                ActionOnly = e.OnAction.ActionOnly,
                SourceType = PanelActionSource.Input,
                SourceId = e.Id,
                SourceName = e.Name
            }).ToListAsync();
        // Per-user actions are skipped when the reader is deleted or has UserActionDisable set, or
        // when the user is deleted. SourceDesc holds the reader name, and SourceName joins first
        // and last name with a space.
        var userActions = await db.UserReaderPanelActions
            .Where(e => e.Reader.ParentPanelId == id && e.Reader.DeletedOn == null
                     && !e.Reader.UserActionDisable
                     && e.User.DeletedOn == null
                     && e.PanelAction != null)
            .Select(e => new PanelActionView()
            {
                Id = e.PanelActionId,
                ActionType = e.PanelAction!.ActionType,
                Condition = e.PanelAction!.Condition,
                Target = e.PanelAction.Target,
                Param1 = e.PanelAction.Param1,
                Param2 = e.PanelAction.Param2,
                ConditionTarget = e.PanelAction.ConditionTarget,
                LinkedActionIndex = e.PanelAction.LinkedActionIndex,
                ActionStartReport = e.PanelAction.ActionStartReport,
                ActionFinishReport = e.PanelAction.ActionFinishReport,
                ActionOnly = e.PanelAction.ActionOnly,
                SourceType = PanelActionSource.User,
                SourceDesc = e.Reader.Name,
                SourceId = e.UserId,
                SourceName = e.User.FirstName + " " + e.User.LastName
            }).ToListAsync();
        // For reader actions, SourceDesc holds the ReaderActionValidUserOnly flag rendered as text
        // by ToString.
        var readerActions = await db.Readers
            .Where(e => e.DeletedOn == null && e.ParentPanelId == id && e.ReaderActionId.HasValue)
            .Select(e => new PanelActionView()
            {
                Id = e.ReaderActionId!.Value,
                ActionType = e.ReaderAction!.ActionType,
                Condition = e.ReaderAction!.Condition,
                Target = e.ReaderAction.Target,
                Param1 = e.ReaderAction.Param1,
                Param2 = e.ReaderAction.Param2,
                ConditionTarget = e.ReaderAction.ConditionTarget,
                LinkedActionIndex = e.ReaderAction.LinkedActionIndex,
                ActionStartReport = e.ReaderAction.ActionStartReport,
                ActionFinishReport = e.ReaderAction.ActionFinishReport,
                ActionOnly = e.ReaderAction.ActionOnly,
                SourceType = PanelActionSource.Reader,
                SourceDesc = e.ReaderActionValidUserOnly.ToString(),
                SourceId = e.Id,
                SourceName = e.Name
            }).ToListAsync();
        // The five triple-swipe slots (0 to 4) are separate columns on the reader, so each slot
        // needs its own query. SourceDesc holds the slot number, for example "3" for
        // ReaderTSAction3.
        var readerTS0 = await db.Readers
            .Where(e => e.DeletedOn == null && e.ParentPanelId == id && e.ReaderTSAction0Id.HasValue)
            .Select(e => new PanelActionView()
            {
                Id = e.ReaderTSAction0Id!.Value,
                ActionType = e.ReaderTSAction0!.ActionType,
                Condition = e.ReaderTSAction0!.Condition,
                Target = e.ReaderTSAction0.Target,
                Param1 = e.ReaderTSAction0.Param1,
                Param2 = e.ReaderTSAction0.Param2,
                ConditionTarget = e.ReaderTSAction0.ConditionTarget,
                LinkedActionIndex = e.ReaderTSAction0.LinkedActionIndex,
                ActionStartReport = e.ReaderTSAction0.ActionStartReport,
                ActionFinishReport = e.ReaderTSAction0.ActionFinishReport,
                ActionOnly = e.ReaderTSAction0.ActionOnly,
                SourceType = PanelActionSource.TripleSwipe,
                SourceDesc = "0",
                SourceId = e.Id,
                SourceName = e.Name
            }).ToListAsync();
        var readerTS1 = await db.Readers
             .Where(e => e.DeletedOn == null && e.ParentPanelId == id && e.ReaderTSAction1Id.HasValue)
             .Select(e => new PanelActionView()
             {
                 Id = e.ReaderTSAction1Id!.Value,
                 ActionType = e.ReaderTSAction1!.ActionType,
                 Condition = e.ReaderTSAction1!.Condition,
                 Target = e.ReaderTSAction1.Target,
                 Param1 = e.ReaderTSAction1.Param1,
                 Param2 = e.ReaderTSAction1.Param2,
                 ConditionTarget = e.ReaderTSAction1.ConditionTarget,
                 LinkedActionIndex = e.ReaderTSAction1.LinkedActionIndex,
                 ActionStartReport = e.ReaderTSAction1.ActionStartReport,
                 ActionFinishReport = e.ReaderTSAction1.ActionFinishReport,
                 ActionOnly = e.ReaderTSAction1.ActionOnly,
                 SourceType = PanelActionSource.TripleSwipe,
                 SourceDesc = "1",
                 SourceId = e.Id,
                 SourceName = e.Name
             }).ToListAsync();
        var readerTS2 = await db.Readers
             .Where(e => e.DeletedOn == null && e.ParentPanelId == id && e.ReaderTSAction2Id.HasValue)
             .Select(e => new PanelActionView()
             {
                 Id = e.ReaderTSAction2Id!.Value,
                 ActionType = e.ReaderTSAction2!.ActionType,
                 Condition = e.ReaderTSAction2!.Condition,
                 Target = e.ReaderTSAction2.Target,
                 Param1 = e.ReaderTSAction2.Param1,
                 Param2 = e.ReaderTSAction2.Param2,
                 ConditionTarget = e.ReaderTSAction2.ConditionTarget,
                 LinkedActionIndex = e.ReaderTSAction2.LinkedActionIndex,
                 ActionStartReport = e.ReaderTSAction2.ActionStartReport,
                 ActionFinishReport = e.ReaderTSAction2.ActionFinishReport,
                 ActionOnly = e.ReaderTSAction2.ActionOnly,
                 SourceType = PanelActionSource.TripleSwipe,
                 SourceDesc = "2",
                 SourceId = e.Id,
                 SourceName = e.Name
             }).ToListAsync();
        var readerTS3 = await db.Readers
             .Where(e => e.DeletedOn == null && e.ParentPanelId == id && e.ReaderTSAction3Id.HasValue)
             .Select(e => new PanelActionView()
             {
                 Id = e.ReaderTSAction3Id!.Value,
                 ActionType = e.ReaderTSAction3!.ActionType,
                 Condition = e.ReaderTSAction3!.Condition,
                 Target = e.ReaderTSAction3.Target,
                 Param1 = e.ReaderTSAction3.Param1,
                 Param2 = e.ReaderTSAction3.Param2,
                 ConditionTarget = e.ReaderTSAction3.ConditionTarget,
                 LinkedActionIndex = e.ReaderTSAction3.LinkedActionIndex,
                 ActionStartReport = e.ReaderTSAction3.ActionStartReport,
                 ActionFinishReport = e.ReaderTSAction3.ActionFinishReport,
                 ActionOnly = e.ReaderTSAction3.ActionOnly,
                 SourceType = PanelActionSource.TripleSwipe,
                 SourceDesc = "3",
                 SourceId = e.Id,
                 SourceName = e.Name
             }).ToListAsync();
        var readerTS4 = await db.Readers
             .Where(e => e.DeletedOn == null && e.ParentPanelId == id && e.ReaderTSAction4Id.HasValue)
             .Select(e => new PanelActionView()
             {
                 Id = e.ReaderTSAction4Id!.Value,
                 ActionType = e.ReaderTSAction4!.ActionType,
                 Condition = e.ReaderTSAction4!.Condition,
                 Target = e.ReaderTSAction4.Target,
                 Param1 = e.ReaderTSAction4.Param1,
                 Param2 = e.ReaderTSAction4.Param2,
                 ConditionTarget = e.ReaderTSAction4.ConditionTarget,
                 LinkedActionIndex = e.ReaderTSAction4.LinkedActionIndex,
                 ActionStartReport = e.ReaderTSAction4.ActionStartReport,
                 ActionFinishReport = e.ReaderTSAction4.ActionFinishReport,
                 ActionOnly = e.ReaderTSAction4.ActionOnly,
                 SourceType = PanelActionSource.TripleSwipe,
                 SourceDesc = "4",
                 SourceId = e.Id,
                 SourceName = e.Name
             }).ToListAsync();
        // Union is lazy, so allActions is not stored as a list. Every FirstOrDefault on it in the
        // parent search below walks all eight lists again. Union also drops items that the default
        // equality comparer of PanelActionView considers equal.
        var allActions = inputActions
            .Union(userActions)
            .Union(readerActions)
            .Union(readerTS0)
            .Union(readerTS1)
            .Union(readerTS2)
            .Union(readerTS3)
            .Union(readerTS4);
        //  Linked actions
        var linkedIds = await db.PanelActions
            .Where(e => e.ParentPanelId == id && e.LinkedActionIndex.HasValue)
            .Select(e => e.LinkedActionIndex)
            .Distinct()
            .ToListAsync();
        // linkedIds holds each distinct LinkedActionIndex found on this panel's actions, treated
        // as an action Id. These target actions are loaded without source fields, which the next
        // step fills in.
        var linked = await db.PanelActions
            .Where(e => linkedIds.Contains(e.Id))
            .Select(e => new PanelActionView()
            {
                Id = e.Id,
                ActionType = e.ActionType,
                Condition = e.Condition,
                Target = e.Target,
                Param1 = e.Param1,
                Param2 = e.Param2,
                ConditionTarget = e.ConditionTarget,
                LinkedActionIndex = e.LinkedActionIndex,
                ActionStartReport = e.ActionStartReport,
                ActionFinishReport = e.ActionFinishReport,
                ActionOnly = e.ActionOnly
            }).ToListAsync();
        // Labels each linked action with the source of its chain's head. The lambda reads the list
        // it is mapping through the captured variable, before the reassignment takes effect. The
        // actions are changed in place, so entries already processed keep their new source fields.
        linked = linked.Select(action =>
        {
            // Walks the chain upward, one link at a time. Example: input action 10 links to 11,
            // and 11 links to 12. For action 12, no sourced action links to 12, so linked action
            // 11 becomes the parent. Next, action 10 links to 11 and becomes the parent. Nothing
            // links to 10, so the loop stops and action 12 takes the source of input action 10.
            var parent = action;
            var visited = new[] { action.Id }.ToHashSet();
            PanelActionView? found;
            do
            {
                // At each step, sourced actions are checked before other linked actions. A
                // directly linking sourced action therefore wins over an intermediate one with the
                // same LinkedActionIndex.
                found = allActions.FirstOrDefault(e => e.LinkedActionIndex == parent.Id); //  Is this the ultimate parent
                if (found == null)
                    found = linked.FirstOrDefault(e => e.LinkedActionIndex == parent.Id);  //  Is it intermediate?
                if (found != null && visited.Add(found.Id))
                    parent = found;
                else
                    found = null;
            } while (found != null);
            // The loop stops at an action that no other action links to, or where the next step
            // would return to an action already on the path. If the head is itself a linked action with no source, the source
            // fields copied here are the ones it already holds.
            action.SourceType = parent.SourceType;
            action.SourceDesc = parent.SourceDesc;
            action.SourceId = parent.SourceId;
            action.SourceName = parent.SourceName;
            return action;
        }).ToList();
        // Sourced and linked actions go back in one list. An action that is both directly sourced
        // and a link target can appear twice, once with each label.
        return Ok(new GenericListResponse<PanelActionView>(allActions.Union(linked)));
    }

    /// <summary>
    /// Rejects turning integrated motion on when the panel has more than one non-deleted reader and
    /// the IsNot().TDM() check on the record holds.
    /// </summary>
    private async Task<ValidationResult?> ValidateMotion(MainDatabaseContext context, HardwarePanel record, PropertyInfo property, object? value)
    {
        bool boolVal = false;
        // A null value, or a value whose text does not parse as a bool, passes the check
        // unchanged. Only a parsed true reaches the reader count.
        if (value != null
            && bool.TryParse(value!.ToString(), out boolVal))
            if (boolVal)
                if (record.Readers.Where(a => a.DeletedOn == null).Count() > 1
                    && record.IsNot().TDM())
                    return new ValidationResult(Validation.SingleReaderWithMotion, nameof(record.IntegratedMotionEnabled).ToEnumerable());
        return ValidationResult.Success;
    }

    /// <summary>
    /// Accepts a site Id only if that site exists, is not deleted and belongs to the same partition
    /// as the panel.
    /// </summary>
    private async Task<ValidationResult?> ValidateSiteId(MainDatabaseContext context, HardwarePanel record, PropertyInfo property, object? value)
    {
        // Convert.ToInt32 turns a null value into 0 and throws on text that is not a number. A 0
        // passes only if a live site in the partition has Id 0.
        var newId = Convert.ToInt32(value);
        var site = await context.Sites
                                .Where(a => a.PartitionId == record.PartitionId
                                         && a.DeletedOn == null
                                         && a.Id == newId)
                                .FirstOrDefaultAsync();
        // A site from another partition counts as not found, so the error does not show that the
        // site exists elsewhere.
        if (site == null)
            return new ValidationResult(Validation.SiteNotFound, nameof(record.SiteId).ToEnumerable());
        return ValidationResult.Success;
    }

    /// <summary>
    /// Make sure the MAC address is valid
    /// </summary>
    private async Task<ValidationResult?> ValidateMacAddress(MainDatabaseContext db, HardwarePanel record, PropertyInfo property, object? value)
    {
        // A null or non-string value skips the lookup and passes.
        var newMac = value as string;
        if (newMac != null)
        {
            // Both sides are lowercased, so "AA:BB" and "aa:bb" count as the same address.
            var macString = newMac.ToLower();

            // The match is limited to non-deleted panels of the same customer and leaves out the
            // record being saved. A panel can therefore keep its own address on update, and
            // another customer may use the same address.
            var conflicts = await db.Panels.Where(a =>
                                            a.DeletedOn == null
                                            && a.Id != record.Id
                                            && a.CustomerId == record.CustomerId
                                            && a.PanelMacAddress.ToLower() == macString)
                .AnyAsync();
            if (conflicts)
                return new ValidationResult(Validation.MACInUse, nameof(record.PanelMacAddress).ToEnumerable());
        }
        return ValidationResult.Success;
    }

    /// <summary>
    /// Panel names must be unique, ignoring case, among non-deleted panels with the same site and
    /// customer. The panel being saved is excluded, and a null or non-string name passes.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HardwarePanel record, PropertyInfo property, object? value)
    {
        var newName = value as string;
        if (newName != null)
        {
            // Lowercasing on both sides makes "Front Door" clash with "front door".
            newName = newName.ToLower();

            // The scope uses the SiteId already on the record. A name change checked together with
            // a site change is therefore compared against whichever site the record holds when
            // this runs.
            var conflicts = await db.Panels.Where(a =>
                                            a.SiteId == record.SiteId
                                            && a.DeletedOn == null
                                            && a.Id != record.Id
                                            && a.CustomerId == record.CustomerId
                                            && a.Name.ToLower() == newName)
                .AnyAsync();
            if (conflicts)
                return new ValidationResult(Validation.NameInUse, nameof(record.Name).ToEnumerable());
        }
        return ValidationResult.Success;
    }
}
