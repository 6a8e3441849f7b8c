/*
 * Decodes a Base64 string into text using a chosen character encoding, and returns the text in a
 * result object. Both the input and the encoding are action variables created in the constructor
 * before the parameters are parsed. At run time the delegate validates the parameters, reads the
 * encoding and picks a decoder. It then decodes the Base64 bytes of the input and wraps the text
 * in ConvertFromBase64ActionResult.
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
    [ActionDescription("ConvertFromBase64_Name", "ConvertFromBase64_Description"), ActionCategory("Category_Converters")]
    public class ConvertFromBase64Action
            : ActionBase, IAction
    {

        public ConvertFromBase64Action(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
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
                // The encoding is read once to choose a branch. The input is read inside the
                // chosen branch, so it is read exactly once on each run.
                switch (await Encoding.GetValue(context))
                {
                    // The Unicode option decodes with UTF-32, four bytes per character. For
                    // example, "aAAAAGkAAAA=" gives the bytes 68 00 00 00 69 00 00 00, which
                    // decode to "hi".
                    case EncodingType.Unicode:
                        // Convert.FromBase64String throws FormatException on input that is not
                        // valid Base64 and ArgumentNullException on null. Nothing here catches
                        // either exception.
                        output = System.Text.Encoding.UTF32.GetString(Convert.FromBase64String(await Input.GetValue(context)));
                        break;
                    case EncodingType.UTF7:
                        output = System.Text.Encoding.UTF7.GetString(Convert.FromBase64String(await Input.GetValue(context)));
                        break;
                    case EncodingType.UTF8:
                        output = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(await Input.GetValue(context)));
                        break;
                    // Any encoding value not listed above falls back to ASCII. Bytes above 127
                    // decode as '?', so the output can lose characters.
                    default:
                        output = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(await Input.GetValue(context)));
                        break;
                }

                // The decoded text is the only payload of the success result.
                return ActionResult.Success(new ConvertFromBase64ActionResult(output));
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ActionDescription("ConvertFromBase64_Input_Name", "ConvertFromBase64_Input_Description")]
        [ParameterPriority(1, true)]
        public StringActionVariable Input { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ActionDescription("ConvertFromBase64_Encoding_Name", "ConvertFromBase64_Encoding_Description")]
        [ParameterPriority(2, false)]
        public PrimitiveActionVariable<EncodingType> Encoding { get; set; }
    }

    public class ConvertFromBase64ActionResult
        : IActionResult
    {
        public ConvertFromBase64ActionResult(string output)
        {
            Output = output;
        }

        /// <summary>
        /// The parameterless constructor leaves Output null.
        /// </summary>
        public ConvertFromBase64ActionResult() { }

        public string Output { get; set; }
    }
}
