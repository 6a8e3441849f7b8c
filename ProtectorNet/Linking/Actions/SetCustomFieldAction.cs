/*
 * Writes a string value into one custom field of one user. The constructor creates the required
 * UserId and CustomFieldId variables and the optional Value variable, then parses the parameters
 * into them. Execution validates them, resolves all three against the context and passes them with
 * the context's tenant to SetCustomField. A false result becomes a silent error that names the
 * user, the field and the value.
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
[ActionDescription("SetCustomField_Name", "SetCustomField_Description")]
public class SetCustomFieldAction : ActionBase
{
    private readonly ILinkingDataManager _linkingDataManager;

    #region Parameters

    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [ParameterPriority(1)]
    [SupportsBinding]
    [UIHints("foreignkey")]
	[ActionDescription("SetCustomField_UserId_Name", "SetCustomField_UserId_Description")]
    public PrimitiveActionVariable<int> UserId { get; set; }


    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [ParameterPriority(2)]
    [SupportsBinding]
    [UIHints("foreignkey")]
	[ActionDescription("SetCustomField_CustomFieldId_Name", "SetCustomField_CustomFieldId_Description")]
    public PrimitiveActionVariable<int> CustomFieldId { get; set; }


    /// <summary>
    /// Unlike the two ids, this variable carries no Required attribute; whatever it resolves to,
    /// null or empty included, is passed to the manager unchanged.
    /// </summary>
    [ParameterPriority(3)]
    [SupportsBinding]
	[ActionDescription("SetCustomField_Value_Name", "SetCustomField_Value_Description")]
    public StringActionVariable Value { get; set; }

    #endregion

    public SetCustomFieldAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        : base(serviceProvider, customerId, partitionId, parameters)
    {
        _linkingDataManager     = serviceProvider.GetRequiredService<ILinkingDataManager>();
        UserId                  = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        CustomFieldId           = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        Value                   = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return  async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    int userId      = await UserId.GetValue(context);
                    int customFieldId = await CustomFieldId.GetValue(context);
                    string value    = await Value.GetValue(context);

                    // The customer and partition fixed at construction are not used; only the
                    // context's tenant scopes the write.
                    if (await _linkingDataManager.SetCustomField(context.TenantId, userId, customFieldId, value))
                    {
                        return ActionResult.Success();
                    }

                    // For user 42, field 3 and value Blue the message reads "User 42 Failed to set
                    // Custom Field 3 with Value Blue"; a null value leaves nothing after "Value".
                    ActionResult error = ActionResult.Error(new Exception($"User {userId} Failed to set Custom Field {customFieldId} with Value {value}"));
                    // Only this false-result path is flagged silent; exceptions from the manager
                    // propagate.
                    error.ErrorIsSilent = true;
                    return error;
                };
    }

    public override ActionExpense Expense => ActionExpense.CPU;

    public override bool SupportsFail => true;

    public override bool SupportsTimeout => false;
}
