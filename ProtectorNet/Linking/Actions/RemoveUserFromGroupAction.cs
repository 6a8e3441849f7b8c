/*
 * Takes a user out of an access privilege group as a rule action. Both ids are required integer
 * variables, created empty in the constructor and filled by ParseParameters. Execution validates
 * them, resolves each against the context and calls RemoveUserFromGroup with the context's tenant.
 * A true result is success; a false result becomes an error that names both ids and is flagged
 * silent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;

namespace ProtectorNet.Linking.Actions;

[ActionCategory("Category_User")]
[ActionDescription("RemoveUserFromGroup_Name", "RemoveUserFromGroup_Description")]
public class RemoveUserFromGroupAction : ActionBase
{
    private readonly ILinkingDataManager _linkingDataManager;

    #region Parameters

    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [ParameterPriority(1)]
    [SupportsBinding]
    [UIHints("foreignkey")]
    [ActionDescription("RemoveUserFromGroup_UserId_Name", "RemoveUserFromGroup_UserId_Description")]
    public PrimitiveActionVariable<int> UserId { get; set; }

    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [ParameterPriority(2)]
    [SupportsBinding]
    [UIHints("foreignkey")]
    [ActionDescription("RemoveUserFromGroup_AccessPrivilegeGroupId_Name", "RemoveUserFromGroup_AccessPrivilegeGroupId_Description")]
    public PrimitiveActionVariable<int> AccessPrivilegeGroupId { get; set; }

    #endregion

    public RemoveUserFromGroupAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        : base(serviceProvider, customerId, partitionId, parameters)
    {
        // GetRequiredService makes construction fail when no data manager is registered.
        _linkingDataManager     = serviceProvider.GetRequiredService<ILinkingDataManager>();
        UserId                  = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        AccessPrivilegeGroupId  = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return  async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    int userId      = await UserId.GetValue(context);
                    int accessGroupId = await AccessPrivilegeGroupId.GetValue(context);

                    // Only the tenant from the context scopes the call; the customer and partition
                    // given to the constructor are not passed.
                    if (await _linkingDataManager.RemoveUserFromGroup(context.TenantId, userId, accessGroupId))
                    {
                        return ActionResult.Success();
                    }

                    // For example, user 42 and group 7 give the message "User 42 Not Removed From
                    // Group 7".
                    ActionResult error = ActionResult.Error(new Exception($"User {userId} Not Removed From Group {accessGroupId}"));
                    // Set after the error is created, so only this false-result path is marked
                    // silent; exceptions from the manager propagate unflagged.
                    error.ErrorIsSilent = true;
                    return error;
                };
    }

    public override ActionExpense Expense => ActionExpense.CPU;

    public override bool SupportsFail => true;

    public override bool SupportsTimeout => false;
}
