/*
 * Defines an anti-passback action that clears stored APB states for a single user. The constructor
 * takes the APB manager from the service provider, builds the UserId variable and then parses the
 * parameters. The delegate returned by BuildExecutionFunction runs later with a context. It
 * validates parameters, resolves the user id against that context and hands the tenant and user to
 * the manager, then reports success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.APB;
using ProtectorNet.CommonActors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using Lang = ProtectorNet.Lang;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_APB")]
    [ActionDescription("ResetUsersAPB_Name", "ResetUsersAPB_Description")]
    [FeatureGate(VendorFeatureFlags.AntiPassback)]
    public class ResetUsersAPBAction : ActionBase, IAction
    {
        private readonly IAPBManager _apbManager;

        public ResetUsersAPBAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            _apbManager = serviceProvider.GetRequiredService<IAPBManager>();
            // UserId is built before ParseParameters, so it exists whenever parsing or the
            // execution delegate touches it.
            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);
                // The user id is evaluated per execution through the context, so a bound value can
                // differ between runs. The tenant is taken from the context rather than the
                // constructor's customerId.
                await _apbManager.ClearUserStatesByUser(context.TenantId, await UserId.GetValue(context), null);
                return ActionResult.Success();
            };
        }
        
        public override ActionExpense Expense => ActionExpense.Light;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        #region Parameter Variables

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("ResetUsersAPB_UserId_Name", "ResetUsersAPB_UserId_Description")]
        [ParameterPriority(1, true)]
        public PrimitiveActionVariable<int> UserId { get; set; }
        #endregion
    }
}
