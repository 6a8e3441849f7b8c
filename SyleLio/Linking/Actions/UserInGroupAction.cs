/*
 * Checks whether a user belongs to an access privilege group and turns the answer into a rule
 * action result. The constructor resolves the data manager, creates the two integer variables and
 * then fills them from the parameters. Each run validates the parameters, resolves both ids
 * against the context and asks ILinkingDataManager.UserInGroup for the answer. A member yields
 * success, and anyone else yields a silent error.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using static ProtectorNet.Lang.Linking;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(nameof(Category_User))]
    [ActionDescription(nameof(UserInGroup_Name), nameof(UserInGroup_Description))]
    public class UserInGroupAction : ActionBase, IAction
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every run of this action instance.
        /// </summary>
        private readonly ILinkingDataManager _linkingDataManager;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionDescription(nameof(UserInGroup_UserId_Name), nameof(UserInGroup_UserId_Description))]
        [UIHints("foreignkey")]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        public PrimitiveActionVariable<int> UserId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionDescription(nameof(UserInGroup_AccessPrivilegeGroupId_Name), nameof(UserInGroup_AccessPrivilegeGroupId_Description))]
        [UIHints("foreignkey")]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        public PrimitiveActionVariable<int> AccessPrivilegeGroupId { get; set; }

        public UserInGroupAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            // GetRequiredService throws during construction if no ILinkingDataManager is
            // registered.
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            AccessPrivilegeGroupId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Runs only after both variables exist, so the parsed values have an instance to land
            // in.
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, System.Threading.Tasks.Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context);

                // Each id is read once and reused for both the lookup and the error text, so a
                // bound value is evaluated a single time per run.
                int userId = await UserId.GetValue(context);
                int accessGroupId = await AccessPrivilegeGroupId.GetValue(context);

                // Membership is checked for the context's tenant, not the customerId passed to the
                // constructor.
                if (await _linkingDataManager.UserInGroup(context.TenantId, userId, accessGroupId))
                {
                    return ActionResult.Success();
                }
                else
                {
                    // A user outside the group is reported as a silent error, so the rule can
                    // branch on the failure without it being surfaced as a fault.
                    var error = ActionResult.Error(new Exception($"User {userId} Not in Group {accessGroupId}"));
                    // For example, user 7 checked against group 3 gives the message "User 7 Not in
                    // Group 3".
                    error.ErrorIsSilent = true;

                    return error;
                }

            };
        }
        public override ActionExpense Expense => ActionExpense.Medium;
        /// <summary>
        /// True because the non-member branch returns an error result that a rule can follow as its
        /// fail path.
        /// </summary>
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
        
    }
}
