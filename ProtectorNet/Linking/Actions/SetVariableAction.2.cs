/*
 * Sets session variables on the current action context, one for each parameter pair. Each non-null
 * value is resolved as a string variable, and null values are stored as null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_General")]
    [ActionDescription("SetVariable_Name", "SetVariable_Description")]
    public class SetVariableAction : ActionBase, IAction
    {
        readonly Dictionary<string, object> variablesToSet = new Dictionary<string, object>();

        public SetVariableAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId)
        {
            // Keeps a reference to the caller's dictionary; its keys become the session variable
            // names.
            variablesToSet = parameters;

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            Regex variableChecker = new Regex(@"(\@\{\!?(?<VariableName>[A-Za-z0-9\.]{0,})\}+)");

            return (async context =>
            {
                await ValidateParameters(context);

                foreach (var variable in variablesToSet)
                {
                    // Keys are used as given: unlike in the global variable action, they are not
                    // resolved and not checked for emptiness, and only the values are resolved
                    // against the context.
                    if (variable.Value != null)
                        context.SetSessionVariable(variable.Key, await ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, variable.Value.ToString()).GetValue(context));
                    else
                        context.SetSessionVariable(variable.Key, null);
                }

                return ActionResult.Success();
            });
        }

        public override ActionExpense Expense => ActionExpense.TRIVIAL;

        #region Overrides

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        #endregion
    }
}
