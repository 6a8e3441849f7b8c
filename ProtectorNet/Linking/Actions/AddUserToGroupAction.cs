/*
 * Adds a user to an access privilege group, with both ids supplied as integer action variables.
 * The constructor gets the data manager and creates both variables before it parses the
 * parameters. At run time the delegate validates the parameters, reads both ids through the
 * context and asks the data manager to add the user. A true reply gives success. Any other reply
 * gives an error that is flagged silent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("AddUserToGroup_Name", "AddUserToGroup_Description"), ActionCategory("Category_User")]
    public class AddUserToGroupAction
            : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public AddUserToGroupAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            AccessPrivilegeGroupId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                // Both ids are read through the context on every run, not once when the action is
                // built.
                var userId = await UserId.GetValue(context);
                var accessGroupId = await AccessPrivilegeGroupId.GetValue(context);

                // The boolean reply is the only outcome checked. False covers both a failed add
                // and a user who is already in the group, and the error message does not tell them
                // apart.
                if (await _linkingDataManager.AddUserToGroup(context.TenantId, userId, accessGroupId))
                    return ActionResult.Success();

                var error = ActionResult.Error(new Exception($"User {userId} Not Added To or Already In Group {accessGroupId}"));
                // The error is flagged silent, so this outcome is reported differently from
                // ordinary failures such as a missing partition.
                error.ErrorIsSilent = true;
                return error;
            };
        }

        /// <summary>
        /// This action is rated Medium, while every other action in this set is rated Low.
        /// </summary>
        public override ActionExpense Expense => ActionExpense.Medium;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        /// <summary>
        /// UserId is required and has parameter priority 1, ahead of the group id at priority 2.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints("foreignkey")]
        [ActionDescription("AddUserToGroup_UserId_Name", "AddUserToGroup_UserId_Description")]
        public PrimitiveActionVariable<int> UserId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [UIHints("foreignkey")]
        [ActionDescription("AddUserToGroup_AccessPrivilegeGroupId_Name", "AddUserToGroup_AccessPrivilegeGroupId_Description")]
        public PrimitiveActionVariable<int> AccessPrivilegeGroupId { get; set; }
    }
}
