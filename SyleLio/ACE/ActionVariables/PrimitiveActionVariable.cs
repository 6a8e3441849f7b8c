namespace ProtectorNet.ACE.ActionVariables
{
    using System;
    using System.Reflection;
    using System.Threading.Tasks;
    using ProtectorNet.ACE.Abstract;

    /// <summary>
    /// Primitive action var.
    /// </summary>
    /// <typeparam name="T">Primitive type.</typeparam>
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.ActionVariableBase" />
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.IActionVariable&lt;T, T&gt;" />
    public class PrimitiveActionVariable<T> : ActionVariableBase, IActionVariable<T, T>
    {
        private T value;
        private bool isExpression;
        private string expression;
        private readonly IVariableParser _variableParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimitiveActionVariable{T}" /> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="val">Value.</param>
        public PrimitiveActionVariable(IVariableParser parser, T val = default)
        {
            this._variableParser = parser;
            this.isExpression = false;
            this.value = val;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimitiveActionVariable{T}" /> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="val">Value.</param>
        public PrimitiveActionVariable(IVariableParser parser, string val)
        {
            this._variableParser = parser;
            // Any string given to this overload is treated as an expression; it is never parsed as
            // a literal.
            this.isExpression = true;
            this.expression = val;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="val">T value.</param>
        public void SetValue(T val)
        {
            this.value = val;
            this.isExpression = false;
            this.expression = null;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="val">Expression.</param>
        public void SetValue(string val)
        {
            this.value = default;
            this.expression = val;
            this.isExpression = true;
        }

        /// <summary>
        /// Gets value.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <returns>Value as T.</returns>
        public async Task<T> GetValue(IActionContext context)
        {
            if (!this.isExpression)
            {
                return this.value;
            }

            // Only for bool, and only with an extended expression, are strings wrapped during
            // resolution, so the result can be evaluated as a condition.
            bool wrapStrings = false;
            Type genType = this.GetType().GenericTypeArguments[0];
            if (genType == typeof(bool))
            {
                if (this._variableParser.IsExtendedExpression(this.expression))
                {
                    wrapStrings = true;
                }
            }

            string retrieved = await this._variableParser.GetExpressionAsString(context, this.expression, wrapStrings);

            if (string.IsNullOrEmpty(retrieved))
            {
                // An empty resolution yields default(T), for example false or 0.
                return default(T);
            }
            else
            {
                if (this._variableParser.IsExtendedExpression(retrieved))
                {
                    retrieved = this._variableParser.GetExtendedExpressionAsString(context, retrieved);
                }
            }

            if (this is PrimitiveActionVariable<bool>)
            {
                // "true" in any case, or "1", means true. Other text falls through to ChangeType,
                // where "false" parses and anything else throws.
                if (retrieved.ToLower() == "true" || retrieved == "1")
                {
                    return (T)Convert.ChangeType("true", typeof(T));
                }
            }
            else
            {
                Type typeRef = this.GetType().GetGenericArguments()[0];
                if (typeRef.IsEnum)
                {
                    // Enum names match case-insensitively; an unknown name throws
                    // ArgumentException.
                    object enumVal = Enum.Parse(typeRef, retrieved, true);
                    return (T)Convert.ChangeType(enumVal, this.GetType().GetGenericArguments()[0]);
                }
            }

            Type t = typeof(T);
            // Converts to the underlying type, so a Nullable int takes the int path.
            t = Nullable.GetUnderlyingType(t) ?? t;

            // The lowercasing matters only for text targets, where it changes the case of the
            // result.
            return (T)Convert.ChangeType(retrieved.ToLower(), t);
        }

        /// <summary>
        /// Returns a string that represents the current value.
        /// </summary>
        /// <returns>A string that represents the current value, which can be expression also.</returns>
        public override string ToString()
        {
            // A plain value that is null makes this throw NullReferenceException.
            return this.isExpression ? this.expression : this.value.ToString();
        }
    }
}
