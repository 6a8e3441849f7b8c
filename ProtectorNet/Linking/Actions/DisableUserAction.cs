/*
 * Disables a user's access by looking the user up, optionally marking them disabled in the data
 * store, and sending a disable command for each of their live cards to connected panels. The rule
 * engine builds it with a parameter dictionary, and ParseParameters binds that dictionary into the
 * UserId, PanelId and Temporary variables. Each run validates those bound values before acting. A
 * temporary disable only sends panel commands and leaves the stored user alone, which is why
 * validation requires a specific panel for it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Holidays;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ProtectorNet.ACE.Abstract.ActionCategory("Category_User", false), ProtectorNet.ACE.Abstract.ActionDescription("DisableUser_Name", "DisableUser_Description", false)]
    public class DisableUserAction : ProtectorNet.ACE.Abstract.ActionBase, ProtectorNet.ACE.Abstract.IAction
    {
        /// <summary>
        /// Used both to resolve the user and to persist a permanent disable.
        /// </summary>
        private readonly ProtectorNet.ACE.Server.ILinkingDataManager _linkingDataManager;
        /// <summary>
        /// Supplies the panels currently connected for a tenant, and only these receive card
        /// commands.
        /// </summary>
        private readonly ProtectorNet.Controllers.Gen1.Abstract.IPanelStateManager _panelStateManager;

        public DisableUserAction(System.IServiceProvider serviceProvider, int customerId, int partitionId, System.Collections.Generic.Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ProtectorNet.ACE.Server.ILinkingDataManager>();
            _panelStateManager = serviceProvider.GetRequiredService<ProtectorNet.Controllers.Gen1.Abstract.IPanelStateManager>();

            // The variables must exist before ParseParameters runs at the end of the constructor,
            // or the parameters would have nothing to bind into.
            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Starts as false, so an unbound Temporary means a permanent disable.
            Temporary = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider, false);

            ParseParameters(parameters);
        }

        public override ActionExpense Expense => ActionExpense.Instant;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [SupportsBinding, Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ActionDescription("DisableUser_Action_UserId_Name", "DisableUser_Action_UserId_Description")]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        public PrimitiveActionVariable<int> UserId { get; set; }

        [SupportsBinding, ActionDescription("DisableUser_Action_PanelId_Name", "DisableUser_Action_PanelId_Description")]
        [ParameterPriority(2)]
        [UIHints("foreignkey")]
        public PrimitiveActionVariable<int> PanelId { get; set; }

        [SupportsBinding, ActionDescription("DisableUser_Action_Temporary_Name", "DisableUser_Action_Temporary_Description"), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(3)]
        [DefaultValue(false)]
        public PrimitiveActionVariable<bool> Temporary { get; set; }

        /// <summary>
        /// Gathers the base class's results and this class's own check into ValidationResults, then
        /// throws them together, so one failure lists every problem.
        /// </summary>
        public override async Task ValidateParameters(IActionContext context, bool throwException = true)
        {
            // Passing false stops the base from throwing early and leaves its results in
            // ValidationResults, where they are merged with the check below.
            await base.ValidateParameters(context, false);
            List<ValidationResult> results = new List<ValidationResult>();

            // PanelId 0 stands for every connected panel, and a temporary disable across all of
            // them is rejected: PanelId 0 with Temporary true adds TemporaryRequiresPanel.
            if (await PanelId.GetValue(context) == 0 && await Temporary.GetValue(context))
                results.Add(new ValidationResult(ProtectorNet.Lang.Validation.TemporaryRequiresPanel));

            if (ValidationResults == null)
                ValidationResults = results;
            else
                (ValidationResults as List<ValidationResult>).AddRange(results);

            // ValidationResult.Success entries are filtered out, so only real errors cause the
            // throw.
            if (throwException && ValidationResults.Where(a => a != ValidationResult.Success).Any())
                throw new ActionValidationException(ValidationResults.Where(a => a != ValidationResult.Success).ToList());
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                // Validates with throwing on, so a bad binding ends the run with
                // ActionValidationException instead of an error result.
                await ValidateParameters(context);

                var user = await _linkingDataManager.FindUser(context, await UserId.GetValue(context), true);

                if (user == null)
                    return ActionResult.Error(new Exception(string.Format(ProtectorNet.Lang.Linking.Error_UserNotFoundFormat, await UserId.GetValue(context))));

                // A permanent disable is saved before any panel command is sent, while a temporary
                // one leaves the stored user untouched.
                if (!(await Temporary.GetValue(context)))
                    await _linkingDataManager.DisableUser(context, user.Id);

                var selPanelId = await PanelId.GetValue(context);

                foreach (var panel in await _panelStateManager.Connected(context.TenantId))
                {
                    // With PanelId 5, only the connected panel whose id is 5 gets commands, and
                    // with 0 every connected panel does. Cards with a DeletedOn value are skipped.
                    // Site code and card number are narrowed to ushort and uint for the command.
                    if (selPanelId == 0 || selPanelId == (int)panel.PanelId)
                        foreach (var card in user.Cards.Where(a => !a.DeletedOn.HasValue))
                            await panel.Send(new UserDisableCommand(panel.PanelId, (ushort)card.SiteCode, (uint)card.CardNumber));
                }

                return ActionResult.Success();
            };
        }
    }
}
