/*
 * Writes any number of global variables for the run's tenant and partition, taking each parameter
 * pair as one assignment. The parameters go into variablesToSet rather than to the base
 * constructor. At run time both the key and the value of each pair are resolved as string
 * variables, so either may contain bindings, and the result is stored through the global variable
 * manager.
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
    [ActionDescription("SetGlobalVariable_Name", "SetGlobalVariable_Description")]
    public class SetGlobalVariableAction : ActionBase, IAction
    {
        private readonly IGlobalVariableManager _globalVariableManager;

        readonly Dictionary<string, object> variablesToSet = new Dictionary<string, object>();

        public SetGlobalVariableAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId)
        {
            _globalVariableManager = serviceProvider.GetRequiredService<IGlobalVariableManager>();

            // Keeps a reference to the caller's dictionary; every entry, whatever its name, is
            // treated as a variable to set.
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
                    // The key text is itself resolved against the context, so the variable written
                    // is named by what the key evaluates to.
                    var variKey = ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, variable.Key.ToString());
                    var variableKey = await variKey.GetValue(context);

                    // Stops at the first key that resolves to null or empty; pairs handled before
                    // it have already been written.
                    if (string.IsNullOrEmpty(variableKey))
                        return ActionResult.Error("Variable key cannot be empty");

                    if (variable.Value != null)
                    {
                        var value = ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, variable.Value.ToString());
                        var val = await value.GetValue(context);
                        // Tenant and partition come from the context, not from the partitionId
                        // given to the constructor.
                        await _globalVariableManager.SetGlobalVariable(context.TenantId, context.PartitionId, variableKey, val);
                    }
                    else
                    {
                        // A null parameter value is stored as null rather than resolved.
                        await _globalVariableManager.SetGlobalVariable(context.TenantId, context.PartitionId, variableKey, null);
                    }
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
