/*
 * Holds a typed collection either as a literal list or as an expression that names a variable,
 * which is looked up when the value is requested. The string constructor and the string SetValue
 * both ask the parser whether the text is an expression. If it is, the text is kept and resolved
 * later by GetValue; otherwise it is split on commas into a list at once. Every SetValue overload
 * writes value, expression and isExpression together, so only one of the two sources is in use.
 * The non-generic enumerator sees only the literal list, while GetValue resolves expressions
 * through the action context or the global variable manager.
 */
namespace ProtectorNet.ACE.ActionVariables
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using ProtectorNet.ACE.Abstract;

    /// <summary>
    /// Collection action variable.
    /// </summary>
    /// <typeparam name="T">Collection type.</typeparam>
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.ActionVariableBase" />
    /// <seealso cref="System.Collections.IEnumerable" />
    /// <seealso cref="ProtectorNet.ACE.ActionVariables.IActionVariable&lt;System.Collections.Generic.IEnumerable&lt;T&gt;, System.Collections.Generic.IEnumerable&lt;T&gt;&gt;" />
    public class CollectionActionVariable<T> : ActionVariableBase, IEnumerable, IActionVariable<IEnumerable<T>, IEnumerable<T>>
    {
        private readonly IVariableParser _variableParser;
        /// <summary>
        /// Only the dependency-injection constructor sets this field; with the other constructors
        /// it stays null, so Global. names are not looked up in GetEnumerableVariable.
        /// </summary>
        private readonly IGlobalVariableManager _globalVariableManager;
        private string expression;
        private IEnumerable<T> value;
        /// <summary>
        /// True when expression holds text to resolve in GetValue; value is null in that state.
        /// </summary>
        private bool isExpression;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionActionVariable{T}" /> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="globalVariableManager">Global variable manager.</param>
        [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
        public CollectionActionVariable(IVariableParser parser, IGlobalVariableManager globalVariableManager)
        {
            // Starts empty: GetValue returns null and enumeration yields nothing until a SetValue
            // call.
            this.isExpression = false;
            this.value = null;
            this.expression = null;
            this._variableParser = parser;
            this._globalVariableManager = globalVariableManager;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionActionVariable{T}" /> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="val">Value.</param>
        public CollectionActionVariable(IVariableParser parser, IEnumerable<T> val)
        {
            // Keeps the given collection as it is; expression stays null from its field default.
            this.isExpression = false;
            this.value = val;
            this._variableParser = parser;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionActionVariable{T}" /> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="val">Value.</param>
        public CollectionActionVariable(IVariableParser parser, string val)
        {
            this._variableParser = parser;
            // The parser picks the mode: expression text is stored for later, and anything else is
            // parsed now, so a literal that fails conversion throws here rather than in GetValue.
            if (this._variableParser.IsExpression(val))
            {
                this.value = null;
                this.expression = val;
                this.isExpression = true;
            }
            else
            {
                this.value = this.ParseStringAsEmumerable(val);
                this.expression = null;
                this.isExpression = false;
            }
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            // Resolving an expression needs an action context, so enumerating an expression
            // variable yields no items; GetValue gives the resolved list.
            if (this.isExpression || this.value == null)
            {
                return new List<T>().GetEnumerator();
            }

            return this.value.GetEnumerator();
        }

        /// <summary>
        /// Gets value.
        /// </summary>
        /// <param name="context">Action context.</param>
        /// <returns>Collection.</returns>
        public virtual async Task<IEnumerable<T>> GetValue(IActionContext context)
        {
            if (this.isExpression)
            {
                return await this.GetEnumerableVariable(context);
            }

            return this.value;
        }

        /// <summary>
        /// Sets value.
        /// </summary>
        /// <param name="val">Collection.</param>
        public virtual void SetValue(IEnumerable val)
        {
            // The cast throws InvalidCastException when val is not an IEnumerable<T>, for example
            // a List<object> for CollectionActionVariable<int>; null passes through.
            this.value = (IEnumerable<T>)val;
            this.expression = null;
            this.isExpression = false;
        }

        /// <summary>
        /// Sets value.
        /// </summary>
        /// <param name="val">Collection.</param>
        public virtual void SetValue(IEnumerable<T> val)
        {
            this.value = val;
            this.expression = null;
            this.isExpression = false;
        }

        /// <summary>
        /// Sets value.
        /// </summary>
        /// <param name="val">String value.</param>
        public virtual void SetValue(string val)
        {
            if (this._variableParser.IsExpression(val))
            {
                this.value = null;
                this.expression = val;
                this.isExpression = true;
            }
            else
            {
                this.value = this.ParseStringAsEmumerable(val);
                this.expression = null;
                this.isExpression = false;
            }
        }

        /// <summary>
        /// Parses string as emumerable.
        /// </summary>
        /// <param name="val">Value of string.</param>
        /// <returns>Collection.</returns>
        private IEnumerable<T> ParseStringAsEmumerable(string val)
        {
            // Null or empty text gives an empty array rather than a list holding one empty item.
            if (string.IsNullOrEmpty(val))
            {
                return new T[0];
            }

            // Outer square brackets are optional, so "[1,2,3]" and "1,2,3" give the same list.
            if (val.StartsWith("[") && val.EndsWith("]"))
            {
                val = val.Substring(1, val.Length - 2);
            }

            // Every comma splits, with no quoting or trimming: for T string, "a, b" yields "a" and
            // " b" with the space kept, and a trailing comma adds an empty item, which fails for
            // numeric T.
            string[] split = val.Split(',');
            List<T> lst = new List<T>();
            foreach (string item in split)
            {
                // Convert.ChangeType needs a target it can convert strings to; for other T it
                // throws InvalidCastException.
                lst.Add((T)Convert.ChangeType(item, typeof(T)));
            }

            return lst;
        }

        /// <summary>
        /// Converts object to type.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>Instance of T.</returns>
        private T ConvertObjectToType(object obj)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
            {
                return (T)converter.ConvertFrom(obj);
            }

            return default(T);
        }

        /// <summary>
        /// Gets enumerable variable.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <returns>A Task with result of type IEnumerable{T}.</returns>
        private async Task<IEnumerable<T>> GetEnumerableVariable(IActionContext context)
        {
            IEnumerable<T> result = new List<T>();
            // Matches @{...} placeholders whose names hold word characters, hyphens, whitespace,
            // dots and square brackets; only the first match is used and text around it is
            // ignored.
            MatchCollection matches = Regex.Matches(this.expression, @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}");
            if (this.isExpression && !string.IsNullOrEmpty(this.expression) && matches.Count >= 1)
            {
                Match matchFirst = matches[0];

                // Groups[0] is the whole match, so the @{ and } markers are stripped here;
                // "@{Session.Items}" becomes "Session.Items".
                string variableName = matchFirst.Groups[0].Value.Replace("@{", "", StringComparison.InvariantCultureIgnoreCase)
                .Replace("}", "", StringComparison.InvariantCultureIgnoreCase);

                object finalValue = null;

                // The prefix picks the source: LastResult., Session. or Global.; a name with none
                // of these leaves finalValue null, so an empty list is returned.
                if (this.isExpression && variableName.StartsWith("LastResult.", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Replace removes every occurrence of the prefix, not only the one at the
                    // start.
                    variableName = variableName.Replace("LastResult.", "", StringComparison.InvariantCultureIgnoreCase);
                    finalValue = await context.GetLastResultVariable(variableName);
                }
                else if (variableName.StartsWith("Session.", StringComparison.InvariantCultureIgnoreCase))
                {
                    variableName = variableName.Replace("Session.", "", StringComparison.InvariantCultureIgnoreCase);
                    finalValue = await context.GetSessionVariable(variableName);
                }
                else if (this._globalVariableManager != null && variableName.StartsWith("Global.", StringComparison.InvariantCultureIgnoreCase))
                {
                    variableName = variableName.Replace("Global.", "", StringComparison.InvariantCultureIgnoreCase);
                    // Global values are looked up by the context's tenant id and partition id as
                    // well as by name.
                    finalValue = await this._globalVariableManager.GetGlobalVariable(context.TenantId, context.PartitionId, variableName);
                }

                if (finalValue == null)
                {
                    return result;
                }

                // A value already typed as IEnumerable<T> is returned as it is; anything else goes
                // through ToString and the comma parser, so a stored "1,2" gives 1 and 2 for T
                // int.
                if (typeof(IEnumerable<T>).IsAssignableFrom(finalValue.GetType()))
                {
                    return (IEnumerable<T>)finalValue;
                }
                else
                {
                    return this.ParseStringAsEmumerable(finalValue.ToString());
                }
            }

            // An expression with no placeholder gives an empty list.
            return result;
        }
    }
}
