/*
 * Defines an anti-passback action that clears stored user states for one site. The constructor
 * resolves the APB manager from the service provider, creates the SiteId variable and then parses
 * the incoming parameter dictionary. BuildExecutionFunction does no work itself: it returns a
 * delegate that, when run with a context, validates parameters, resolves the site id and asks the
 * manager to clear states for that tenant and site.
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
    [ActionDescription("ResetSitesAPB_Name", "ResetSitesAPB_Description")]
    [FeatureGate(VendorFeatureFlags.AntiPassback)]
    public class ResetSitesAPBAction : ActionBase, IAction
    {
        private readonly IAPBManager _apbManager;

        public ResetSitesAPBAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            _apbManager = serviceProvider.GetRequiredService<IAPBManager>();
            // SiteId is created before ParseParameters is called, so the property is already
            // non-null when parsing and execution reach it.
            SiteId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);
                // The site id is read from the context on every run rather than fixed at
                // construction. The tenant also comes from the context, not from the customerId
                // given to the constructor.
                await _apbManager.ClearUserStatesBySite(context.TenantId, await SiteId.GetValue(context));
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
        [ActionDescription("ResetSitesAPB_SiteId_Name", "ResetSitesAPB_SiteId_Description")]
        [ParameterPriority(1, true)]
        public PrimitiveActionVariable<int> SiteId { get; set; }
        #endregion
    }
}
