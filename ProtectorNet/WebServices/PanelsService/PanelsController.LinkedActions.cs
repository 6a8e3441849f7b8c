/*
 * Serves HTTP endpoints for panel actions that chain through LinkedActionIndex, where each action
 * holds the Id of the next one. GetLinkedActions follows that chain from a starting action and
 * returns the actions after it. GetLinkedAction returns one action by Id. UpdateCreateLinkedAction
 * edits, creates or removes the action linked from a given one and rewires the parent's link.
 * Every endpoint first obtains the database context and the admin session.
 */
#nullable enable

using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        [HttpGet("/api/Panels/LinkedAction/All/{actionId}")]
        public async Task<ActionResult<GenericFindResponse<List<PanelAction>>>> GetLinkedActions([FromRoute] int? actionId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var panelActions = new List<PanelAction>();
            // A missing route value yields an OK response with an empty list, not an error.
            if (!actionId.HasValue)
                return new OkObjectResult(new GenericFindResponse<List<PanelAction>>(panelActions));

            var action = await db.PanelActions.Where(e => e.Id == actionId).FirstOrDefaultAsync();

            // An unknown start action or one without a link also gives an empty list; the start
            // action itself is never part of the result.
            if (action == null || !action.LinkedActionIndex.HasValue)
                return new OkObjectResult(new GenericFindResponse<List<PanelAction>>(panelActions));

            var linkedAction = await db.PanelActions.Where(e => e.Id == action.LinkedActionIndex).FirstOrDefaultAsync();

            if (linkedAction == null)
                return new OkObjectResult(new GenericFindResponse<List<PanelAction>>(panelActions));

            var getAllLinkedActions = false;
            // Seeding with the start Id stops cycles; for 5→8→5 the result is [8], because adding
            // 5 again fails.
            var visitedIds = new HashSet<int> { action.Id };

            while (!getAllLinkedActions)
            {
                // A link whose target Id no longer exists ends the walk, keeping the actions
                // gathered so far.
                if (linkedAction == null)
                {
                    getAllLinkedActions = true;
                    break;
                }

                if (!visitedIds.Add(linkedAction.Id))
                {
                    getAllLinkedActions = true;
                    break;
                }

                // The last action in the chain is added here, since the normal path below adds an
                // action only after fetching its successor.
                if (!linkedAction.LinkedActionIndex.HasValue)
                {
                    getAllLinkedActions = true;
                    panelActions.Add(linkedAction);
                    break;
                }


                var nextIndex = linkedAction.LinkedActionIndex;
                // One database query is issued per link followed.
                var nextAction = await db.PanelActions.Where(e => e.Id == nextIndex).FirstOrDefaultAsync();

                panelActions.Add(linkedAction);

                linkedAction = nextAction;
            }

            return new OkObjectResult(new GenericFindResponse<List<PanelAction>>(panelActions));
        }

        [HttpGet("/api/Panels/LinkedAction/{actionId}")]
        public async Task<ActionResult<GenericFindResponse<PanelAction>>> GetLinkedAction([FromRoute] int actionId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var action = await db.PanelActions.Where(e => e.Id == actionId).FirstOrDefaultAsync();

            // Unlike GetLinkedActions, a missing action here is reported as a validation error.
            if (action == null)
                return await ReturnValidationError(actionId, new[] { new System.ComponentModel.DataAnnotations.ValidationResult("Panel Action Not Found") });

            return new OkObjectResult(new GenericFindResponse<PanelAction>(action));
        }

        [HttpPut("/api/Panels/LinkedAction/{actionId}")]
        public async Task<IActionResult> UpdateCreateLinkedAction([FromRoute] int actionId, [FromBody] PanelAction request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // ParentPanel is loaded so it can be copied onto the linked action below.
            var action = await db.PanelActions.Include(e=>e.ParentPanel).Where(e => e.Id == actionId).FirstOrDefaultAsync();

            if (action == null)
                return await ReturnValidationError(actionId, new[] { new System.ComponentModel.DataAnnotations.ValidationResult("Panel Action Not Found") });

            var addNew = !action.LinkedActionIndex.HasValue;
            var deleted = false;

            // With no existing link, a blank action is prepared and addNew is already true.
            var linkedAction = action.LinkedActionIndex.HasValue ? await db.PanelActions.Where(e => e.Id == action.LinkedActionIndex).FirstOrDefaultAsync() : new PanelAction();

            if (linkedAction == null)
            {
                linkedAction = new PanelAction();
                addNew = true;
            } else if (action.LinkedActionIndex== request.LinkedActionIndex)
            {
                // When the request keeps the same LinkedActionIndex as the parent's current link,
                // a fresh action is created rather than the existing one being edited.
                linkedAction = new PanelAction();
                addNew = true;
            }

            // Fields are copied one by one; the request's Id is not used, so the target is always
            // the looked-up or new action.
            linkedAction.ActionType = request.ActionType;
            linkedAction.Condition = request.Condition;
            linkedAction.Target = request.Target;
            linkedAction.Param1 = request.Param1;
            linkedAction.Param2 = request.Param2;
            linkedAction.ConditionTarget = request.ConditionTarget;
            linkedAction.LinkedActionIndex = request.LinkedActionIndex;
            linkedAction.ActionStartReport = request.ActionStartReport;
            linkedAction.ActionFinishReport = request.ActionFinishReport;
            linkedAction.ActionOnly = request.ActionOnly;
            linkedAction.ParentPanel = action.ParentPanel;

            if (addNew)
            {
                db.PanelActions.Add(linkedAction);
                // A new action of type Do_Nothing returns before SaveChangesAsync runs, and the
                // parent's link stays unchanged.
                if (linkedAction.ActionType == PanelActionCode.Do_Nothing)
                {
                    return Ok(new UpdateLinkedActionResponse()
                    {
                        Refresh = deleted || addNew,
                        LinkedActionId = action.LinkedActionIndex
                    });
                }
            }
            else
            {
                // Setting an existing linked action to Do_Nothing removes it and hands its link to
                // the parent; for 3→7→9 with 7 set to Do_Nothing and request link 9, action 3 then
                // points to 9.
                if (linkedAction.ActionType == PanelActionCode.Do_Nothing)
                {
                    action.LinkedActionIndex = !linkedAction.LinkedActionIndex.HasValue ? null : linkedAction.LinkedActionIndex; db.PanelActions.Remove(linkedAction);
                    deleted = true;
                }
            }

            // The first save assigns the new action its Id, which the parent's link needs next.
            await db.SaveChangesAsync();
            if (addNew)
            {
                action.LinkedActionIndex = linkedAction.Id;
                // A second save stores the parent's updated link.
                await db.SaveChangesAsync();
            }

            // Refresh is true whenever an action was created or removed; LinkedActionId is the
            // parent's link after the changes.
            return Ok(new UpdateLinkedActionResponse()
            {
                Refresh = deleted || addNew,
                LinkedActionId = action.LinkedActionIndex
            });
        }
    }
}
