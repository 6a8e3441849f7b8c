/*
 * Removes a user from an access privilege group through the linking data manager, with both ids
 * resolved from the action context at run time. The constructor fetches the required manager,
 * creates the two integer variables and parses the parameters. Each run validates, resolves the
 * user id and then the group id, and maps the manager's boolean answer to success or to a silent
 * error.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using Microsoft.Extensions.DependencyInjection;
using Enums = ProtectorNet.ACE.Enums;

#endregion

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_User")]
    [ActionDescription("RemoveUserFromGroup_Name", "RemoveUserFromGroup_Description")]
    public class RemoveUserFromGroupAction : ActionBase, IAction
    {

        private readonly ILinkingDataManager _linkingDataManager;

        public RemoveUserFromGroupAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            // GetRequiredService throws when no manager is registered, so a missing registration
            // fails at construction.
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            AccessPrivilegeGroupId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);


            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                int userId = await UserId.GetValue(context);
                int accessGroupId = await AccessPrivilegeGroupId.GetValue(context);

                // Only the tenant from the context is passed; the customer and partition given to
                // the constructor are not used here.
                if (await _linkingDataManager.RemoveUserFromGroup(context.TenantId, userId, accessGroupId))
                    return ActionResult.Success();

                // The message names both ids, so user 12 and group 3 give "User 12 Not Removed
                // From Group 3".
                var error = ActionResult.Error(new Exception($"User {userId} Not Removed From Group {accessGroupId}"));
                // Marks the failure silent, unlike the error from the purge action.
                error.ErrorIsSilent = true;

                return error;
            });
        }

        #region Action Variables

        /// <summary>
        /// Both ids are required, bindable and shown as foreign keys, and they carry priorities 1
        /// and 2.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1)]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("RemoveUserFromGroup_UserId_Name", "RemoveUserFromGroup_UserId_Description")]
        public PrimitiveActionVariable<int> UserId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(2)]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("RemoveUserFromGroup_AccessPrivilegeGroupId_Name", "RemoveUserFromGroup_AccessPrivilegeGroupId_Description")]
        public PrimitiveActionVariable<int> AccessPrivilegeGroupId { get; set; }

        #endregion


        public override ActionExpense Expense => ActionExpense.MEDIUM;

        #region Overrides

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        #endregion
    }
}
