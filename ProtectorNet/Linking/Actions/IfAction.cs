/*
 * Defines a rule step that evaluates a bound true/false condition and lets the rule continue only
 * when it holds. The constructor creates the Expression variable before parsing the parameters, so
 * that parsing has a variable to fill. The execution function normalises the expression into its
 * wrapped form, evaluates it, and turns a false result into a silent error that carries the
 * condition text.
 */
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions;

[ActionCategory(nameof(Lang.Linking.Category_General))]
[ActionDescription(nameof(Lang.Linking.If_Name), nameof(Lang.Linking.If_Description))]
public class IfAction : ActionBase, IAction
{
    public IfAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        : base(serviceProvider, customerId, partitionId, parameters)
    {
        Expression = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async context =>
        {
            // Wraps bare text in the @[...] form, so x > 1 becomes @[x > 1]; the Substring call
            // below relies on this wrapper.
            if (!Expression.ToString().StartsWith("@[", StringComparison.CurrentCultureIgnoreCase)) Expression.SetValue("@[" + Expression + "]");
            var expString = Expression.ToString();
            // Drops the two-character prefix and the closing bracket, so @[x > 1] yields x > 1 for
            // the message.
            var outputString = ActivatorUtilities.CreateInstance<StringActionVariable>(_serviceProvider, expString.Substring(2, expString.Length - 3));
            await ValidateParameters(context, true);

            if (await Expression.GetValue(context) == true)
                return ActionResult.Success();
            else
            {
                ActionResult errResult = ActionResult.Error(new Exception("Condition Not Matched. " + await outputString.GetValue(context)));
                // Marked silent so that an unmet condition stops the rule quietly.
                errResult.ErrorIsSilent = true;
                return errResult;
            }
        };
    }

    public override ActionExpense Expense => ActionExpense.NetworkInput;
    public override bool SupportsFail => true;
    public override bool SupportsTimeout => false;


    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [SupportsBinding]
    [ActionDescription(nameof(Lang.Linking.If_Expression_Name), nameof(Lang.Linking.If_Expression_Description))]
    [ParameterPriority(1)]
    public PrimitiveActionVariable<bool> Expression { get; set; }
}
