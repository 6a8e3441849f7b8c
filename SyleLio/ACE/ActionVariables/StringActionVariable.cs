namespace ProtectorNet.ACE.ActionVariables
{
    using System.Threading.Tasks;
    using ProtectorNet.ACE.Abstract;

    /// <summary>
    /// String action variable.
    /// </summary>
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.ActionVariableBase" />
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.IActionVariable&lt;System.String, System.String&gt;" />
    public class StringActionVariable : ActionVariableBase, IActionVariable<string, string>
    {
        private readonly IVariableParser _variableParser;

        /// <summary>
        /// The value.
        /// </summary>
        protected string value;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringActionVariable"/> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="val">Value.</param>
        public StringActionVariable(IVariableParser parser, string val = null)
        {
            this._variableParser = parser;
            this.value = val;
        }

        /// <summary>
        /// Sets value.
        /// </summary>
        /// <param name="val">String value.</param>
        public void SetValue(string val)
        {
            this.value = val;
        }

        /// <summary>
        /// Gets value.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <returns>Value of instance as string.</returns>
        public async Task<string> GetValue(IActionContext context)
        {
            // Null or empty is returned unchanged without consulting the parser.
            if (string.IsNullOrEmpty(this.value))
            {
                return this.value;
            }

            // Every non-empty value goes through the parser; plain text is expected to come back
            // unchanged.
            string stringVal = await this._variableParser.GetExpressionAsString(context, this.value, false);

            // Extended expressions are resolved in a second pass after the placeholders have been
            // substituted.
            if (this._variableParser.IsExtendedExpression(stringVal))
            {
                return this._variableParser.GetExtendedExpressionAsString(context, stringVal);
            }

            return stringVal;
        }
    }
}
