/*
 * Defines an anti-passback action that records a user as being inside a chosen area. The
 * constructor pulls the linking data manager, the APB manager and a time provider from the service
 * provider, creates the UserId and AreaId variables and then parses the parameters. The returned
 * execution delegate validates parameters and resolves the user, the area and the area's site in
 * that order. It stops with an error result at the first one not found. Otherwise it passes all
 * three to the APB manager with the current UTC time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.APB;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DateHelpers;
using Lang = ProtectorNet.Lang;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_APB")]
    [ActionDescription("SetUsersAPB_Name", "SetUsersAPB_Description")]
    [FeatureGate(VendorFeatureFlags.AntiPassback)]
    public class SetUsersAPBAction : ActionBase, IAction
    {
        private readonly IAPBManager _apbManager;
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly ITimeProvider _timeProvider;

        public SetUsersAPBAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _apbManager = serviceProvider.GetRequiredService<IAPBManager>();
            _timeProvider = serviceProvider.GetRequiredService<ITimeProvider>();

            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Both variables exist before ParseParameters runs, so neither property is null during
            // parsing or execution.
            AreaId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                // Each lookup depends on the previous one succeeding. For example, if user 42 is
                // not found, the action returns an error mentioning 42, and the area and site are
                // never queried.
                var user = await _linkingDataManager.FindUser(context, await UserId.GetValue(context), true);
                if (user == null)
                    return ActionResult.Error(new Exception(string.Format(Lang.Linking.Error_UserNotFoundFormat, await UserId.GetValue(context))));

                var area = await _linkingDataManager.FindArea(context, await AreaId.GetValue(context));
                if (area == null)
                    return ActionResult.Error(new Exception(string.Format(Lang.Linking.Error_AreaNotFoundFormat, await AreaId.GetValue(context))));

                // The site is not a parameter; it comes from the found area's SiteId. So this
                // branch is only reached when an existing area refers to a site that cannot be
                // found.
                var site = await _linkingDataManager.FindSite(context, area.SiteId);
                if (site == null)
                    return ActionResult.Error(new Exception(string.Format(Lang.Linking.Error_SiteNotFoundFormat, area.SiteId)));

                // We do not check here if uses actually exists on area: 
                // we need to reset this user anyway before changing anything about him.
                _apbManager.UserIn(context.TenantId, _timeProvider.UtcNow(), user, user.Cards, site, area, 0);

                return ActionResult.Success();
            };
        }
        
        /// <summary>
        /// SupportsFail is true here because any of the three not-found branches above ends the run
        /// with an error result.
        /// </summary>
        public override ActionExpense Expense => ActionExpense.Light;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        #region Parameter Variables

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(1, true)]
        [ActionDescription("SetUsersAPB_UserId_Name", "SetUsersAPB_UserId_Description")]
        public PrimitiveActionVariable<int> UserId { get; set; }
        #endregion

        #region Parameter Variables

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(2, true)]
        [ActionDescription("SetUsersAPB_AreaId_Name", "SetUsersAPB_AreaId_Description")]
        public PrimitiveActionVariable<int> AreaId { get; set; }
        #endregion
    }
}
