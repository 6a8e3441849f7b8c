/*
 * Hashes a string input with MD5 and returns the hash in a result object. The constructor creates
 * the input variable and parses the parameters. The delegate validates the parameters, reads the
 * input through the context, passes it to MD5Helpers.GetMD5Hash and wraps the returned string in
 * ConvertToMD5HashActionResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ByteTools;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("ConvertToMD5Hash_Name", "ConvertToMD5Hash_Description"), ActionCategory("Category_Converters")]
    public class ConvertToMD5HashAction
            : ActionBase, IAction
    {
        public ConvertToMD5HashAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Input = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                // MD5Helpers.GetMD5Hash produces the hash string alone. Its text format and its
                // handling of null or empty input depend on that helper, not on this action.
                var hash = MD5Helpers.GetMD5Hash(await Input.GetValue(context));

                return ActionResult.Success(new ConvertToMD5HashActionResult(hash));
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ActionDescription("ConvertToMD5Hash_Input_Name", "ConvertToMD5Hash_Input_Description")]
        [ParameterPriority(1, true)]
        public StringActionVariable Input { get; set; }
    }

    /// <summary>
    /// The result holds the hash string in Output. The parameterless constructor leaves it null.
    /// </summary>
    public class ConvertToMD5HashActionResult
        : IActionResult
    {
        public ConvertToMD5HashActionResult(string output)
        {
            Output = output;
        }

        public ConvertToMD5HashActionResult() { }

        public string Output { get; set; }
    }

}
