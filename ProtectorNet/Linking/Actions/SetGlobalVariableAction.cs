/*
 * Stores a set of key/value pairs as global variables for the context's tenant and partition. The
 * constructor keeps the caller's parameter dictionary itself as the list of variables to set. At
 * execution each key and each non-null value is wrapped in a StringActionVariable and resolved
 * against the context. The result is then written through the global variable manager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.Linking.Actions;

[ActionCategory("Category_General")]
[ActionDescription("SetGlobalVariable_Name", "SetGlobalVariable_Description")]
public class SetGlobalVariableAction : ActionBase
{
    private readonly IGlobalVariableManager _globalVariableManager;
    private readonly Dictionary<string, object>       variablesToSet = new Dictionary<string, object>();

    public SetGlobalVariableAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
    : base(serviceProvider, customerId, partitionId)
    {
        _globalVariableManager = serviceProvider.GetRequiredService<IGlobalVariableManager>();
        // The caller's dictionary replaces the empty initial one by reference, so later changes to
        // it show up in the next execution.
        variablesToSet          = parameters;

        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    foreach (KeyValuePair<string, object> variable in variablesToSet)
                    {
                        string variableKey = await ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, variable.Key.ToString()).GetValue(context);

                        // An empty resolved key stops the loop with an error; pairs written
                        // earlier in the same run stay set.
                        if (string.IsNullOrEmpty(variableKey))
                        {
                            return ActionResult.Error("Variable key cannot be empty");
                        }

                        if (variable.Value != null)
                        {
                            // Values of any type go through ToString before resolution, so a
                            // number 5 is stored as the string "5".
                            string val = await ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, variable.Value.ToString()).GetValue(context);

                            await _globalVariableManager.SetGlobalVariable(context.TenantId, context.PartitionId, variableKey, val);
                        }
                        else
                        {
                            // A null value is written as null without any resolution.
                            await _globalVariableManager.SetGlobalVariable(context.TenantId, context.PartitionId, variableKey, null);
                        }
                    }

                    return ActionResult.Success();
                };
    }

    public override ActionExpense Expense => ActionExpense.None;

    public override bool SupportsFail => true;

    public override bool SupportsTimeout => false;
}
