/*
 * Clears a global variable by setting it to null through the global variable manager. The variable
 * name comes from a string action variable. The constructor creates that variable, gets the
 * manager and parses the parameters. The execution delegate validates the parameters, reads the
 * name through the context and writes null for the context's tenant and partition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("ClearGlobalVariable_Name", "ClearGlobalVariable_Description"), ActionCategory("Category_General")]
    public class ClearGlobalVariableAction
        : ActionBase, IAction
    {
        private readonly IGlobalVariableManager _globalVariableManager;

        public ClearGlobalVariableAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId)
        {
            Variable = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            _globalVariableManager = serviceProvider.GetRequiredService<IGlobalVariableManager>();
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                var variableName = await Variable.GetValue(context);

                // Writing null is the whole clear operation. The scope is context.PartitionId, not
                // a partition id held on the action.
                await _globalVariableManager.SetGlobalVariable(context.TenantId, context.PartitionId, variableName, null);

                return ActionResult.Success();
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        /// <summary>
        /// This is the only action in this set that reports SupportsFail as false.
        /// </summary>
        public override bool SupportsFail => false;
        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [UIHints("textarea")]
        [ActionDescription("Variable_Name", "Variable_Description")]
        [ActionPlaceHolder("Variable_PlaceHolder")]
        public StringActionVariable Variable { get; }
    }
}
