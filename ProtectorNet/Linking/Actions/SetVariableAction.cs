/*
 * Sets session variables on the running context from the action's parameter dictionary, which the
 * constructor keeps by reference. Each value is converted with ToString and resolved as a
 * StringActionVariable before it is stored; null values are stored as null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;

namespace ProtectorNet.Linking.Actions;

[ActionCategory("Category_General")]
[ActionDescription("SetVariable_Name", "SetVariable_Description")]
public class SetVariableAction : ActionBase
{
    private readonly Dictionary<string, object> variablesToSet = new Dictionary<string, object>();

    public SetVariableAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
    : base(serviceProvider, customerId, partitionId)
    {
        // Replaces the empty initial dictionary with the caller's, so the same instance drives
        // every execution.
        variablesToSet = parameters;

        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    foreach (KeyValuePair<string, object> variable in variablesToSet)
                    {
                        // Keys are used as given, unlike SetGlobalVariableAction, which resolves
                        // each key first. No key is checked for emptiness, and an empty dictionary
                        // succeeds without setting anything.
                        if (variable.Value != null)
                            context.SetSessionVariable(variable.Key, await ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, variable.Value.ToString()).GetValue(context));
                        else
                            context.SetSessionVariable(variable.Key, null);
                    }

                    return ActionResult.Success();
                };
    }

    public override ActionExpense Expense => ActionExpense.None;

    public override bool SupportsFail => true;

    public override bool SupportsTimeout => false;
}
