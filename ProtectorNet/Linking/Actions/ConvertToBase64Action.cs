/*
 * Encodes text as Base64 after turning it into bytes with a chosen character encoding. This
 * mirrors the decode action. The constructor creates the input and encoding variables and then
 * parses the parameters. The delegate validates the parameters, reads the encoding to pick the
 * byte conversion, converts the input and returns the Base64 string in
 * ConvertToBase64ActionResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System.Text;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("ConvertToBase64_Name", "ConvertToBase64_Description"), ActionCategory("Category_Converters")]
    public class ConvertToBase64Action
        : ActionBase, IAction
    {

        public ConvertToBase64Action(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Input = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Encoding = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<EncodingType>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                string output;
                // The choice of encoding changes the output for the same text, so a value must be
                // decoded with the same encoding that encoded it.
                switch (await Encoding.GetValue(context))
                {
                    // The Unicode option uses UTF-32. For example, "hi" becomes 8 bytes, 68 00 00
                    // 00 69 00 00 00, which encode as "aAAAAGkAAAA=".
                    case EncodingType.Unicode:
                        output = Convert.ToBase64String(System.Text.Encoding.UTF32.GetBytes(await Input.GetValue(context)));
                        break;
                    case EncodingType.UTF7:
                        output = Convert.ToBase64String(System.Text.Encoding.UTF7.GetBytes(await Input.GetValue(context)));
                        break;
                    // With UTF-8, "hi" becomes the bytes 68 69, which encode as "aGk=".
                    case EncodingType.UTF8:
                        output = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(await Input.GetValue(context)));
                        break;
                    // Any other encoding value uses ASCII. Characters outside ASCII become '?'
                    // before encoding, so they cannot be recovered.
                    default:
                        // Encoding.GetBytes throws ArgumentNullException if the input resolves to
                        // null.
                        output = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(await Input.GetValue(context)));
                        break;
                }

                return ActionResult.Success(new ConvertToBase64ActionResult(output));
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ActionDescription("ConvertToBase64_Input_Name", "ConvertToBase64_Input_Description")]
        [ParameterPriority(1, true)]
        public StringActionVariable Input { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ActionDescription("ConvertToBase64_Encoding_Name", "ConvertToBase64_Encoding_Description")]
        [ParameterPriority(2, false)]
        public PrimitiveActionVariable<EncodingType> Encoding { get; set; }
    }

    public class ConvertToBase64ActionResult
        : IActionResult
    {
        public ConvertToBase64ActionResult(string output)
        {
            Output = output;
        }

        /// <summary>
        /// The parameterless constructor leaves Output null.
        /// </summary>
        public ConvertToBase64ActionResult() { }

        public string Output { get; set; }
    }
}
