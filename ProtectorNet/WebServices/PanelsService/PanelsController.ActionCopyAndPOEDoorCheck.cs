/*
 * Private helpers for the panels controller: one copies a chain of panel actions onto another
 * panel and returns the Id where the copied chain starts, and the other collects validation errors
 * when more than one input or relay has a fire-alarm usage.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.SitesService;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using ValidationContext = System.ComponentModel.DataAnnotations.ValidationContext;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    ///     Panels controller for grabbing panel data
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelsController : SydeRo
    {

        /// <summary>
        /// Returns an input relay action index linked to an Id.
        /// </summary>
        /// <param name="linkedActionIndex">(PanelActions) ID to be linked to the new entity</param>
        /// <param name="panelId">Panel to reference for the action.</param>
        /// <param name="db">Open database connection.</param>
        /// <returns>New linked input relay action id.</returns>
        private async Task<int?> GetLinkedActionIndex(int? linkedActionIndex, int panelId, MainDatabaseContext db)
        {
            // A null Id means no action is linked, so nothing is looked up or copied.
            if (!linkedActionIndex.HasValue)
                return null;

            var linkedAction = await db.PanelActions.Where(e => e.Id == linkedActionIndex).FirstOrDefaultAsync();

            if (linkedAction != null)
            {
                // An action that already belongs to the target panel is reused as it is, and its
                // chain is not copied.
                if (linkedAction.ParentPanelId == panelId)
                {
                    return linkedActionIndex;
                }

                // index holds the Id of the copy made in the previous step; 0 means none yet, so
                // the first copy gets no link.
                var index = 0;
                var getAllLinkedActions = false;
                var panelActions = new Stack<PanelAction>();
                var visited = new HashSet<int>();

                // Follows LinkedActionIndex from the given action until it reaches an action with
                // no link, or one already pushed, pushing each action so that the last one in the
                // chain ends up on top of the stack.
                while (!getAllLinkedActions)
                {
                    if (!visited.Add(linkedAction.Id))
                    {
                        getAllLinkedActions = true;
                        continue;
                    }

                    if (!linkedAction.LinkedActionIndex.HasValue)
                    {
                        getAllLinkedActions = true;
                        panelActions.Push(linkedAction);
                        continue;
                    }

                    var nextIndex = linkedAction.LinkedActionIndex;
                    var nextAction = await db.PanelActions.Where(e => e.Id == nextIndex).FirstOrDefaultAsync();

                    panelActions.Push(linkedAction);
                    linkedAction = nextAction;
                }

                // Copies are made from the end of the chain back to its start, because each copy
                // must point at the database Id of the copy of the action that follows it.
                // Example: the chain 10 → 11 → 12 is copied as 12 to a new row, say 50, with no
                // link; then 11 to 51, which links 50; then 10 to 52, which links 51; and 52 is
                // returned.
                while (panelActions.Count > 0)
                {
                    var panelAction = panelActions.Pop();

                    var newAction = new PanelAction()
                    {
                        ActionType = panelAction.ActionType,
                        Condition = panelAction.Condition,
                        Target = panelAction.Target,
                        Param1 = panelAction.Param1,
                        Param2 = panelAction.Param2,
                        ConditionTarget = panelAction.ConditionTarget,
                        ActionStartReport = panelAction.ActionStartReport,
                        ActionFinishReport = panelAction.ActionFinishReport,
                        ActionOnly = panelAction.ActionOnly,
                        ParentPanelId = panelId,
                        LinkedActionIndex = index == 0 ? null : index
                    };

                    db.PanelActions.Add(newAction);

                    // Saving inside the loop is needed so that newAction.Id holds its generated
                    // value before the next copy links to it.
                    await db.SaveChangesAsync();

                    index = newAction.Id;
                }

                // This is the Id of the copy of the first action, which is the start of the new
                // chain on panelId.
                return index;
            }

            // An Id that matches no stored action gives null, the same as having no link.
            return null;
        }

        /// <summary>
        /// Adds one error for each rule that is broken, so both errors can be returned together; an
        /// empty list means the configuration passes.
        /// </summary>
        private IEnumerable<ValidationResult> ValidatePOEDoor(IEnumerable<ODMInputConfiguration> inputs, IEnumerable<ODMRelayConfiguration> relays)
        {
            var errors = new List<ValidationResult>();

            // Only inputs with the External_Alarm_Status usage are counted. One such input is allowed,
            // and two or more add a single error.
            if (inputs.Where(a => a.InputUsage == IOInputUsage.External_Alarm_Status).Count() > 1)
                errors.Add(new ValidationResult(String.Format(Lang.Validation.MultipleExternalAlarm)));

            if (relays.Where(a => a.RelayUsage == IORelayUsage.Alarm_Controller_Interface).Count() > 1)
                errors.Add(new ValidationResult(String.Format(Lang.Validation.MultipleAlarmInterface)));

            return errors;
        }
    }
}
