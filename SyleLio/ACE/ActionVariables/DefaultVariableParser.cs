/*
 * Resolves placeholders in action-plan text. GetExpressionAsString replaces each @{Prefix.Name}
 * with a value looked up from the last result, global variables, the session or the trigger. It
 * then repeats on its own output, so values that contain placeholders are resolved too, up to a
 * fixed depth. GetExtendedExpressionAsString evaluates each @[...] block as script in a fresh Jint
 * engine bounded by the configured limits and splices in the text result. GetExpressionAsObject
 * returns the raw value behind a single placeholder instead of text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jint;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Utilities;

namespace ProtectorNet.ACE.ActionVariables
{
    public class DefaultVariableParser : IVariableParser
    {
        /// <summary>
        /// GetExpressionAsString returns its input unchanged once the depth exceeds this value, so
        /// at most four passes run, at depths 0 through 3.
        /// </summary>
        public const int Max_Recursion_Depth = 3;

        private readonly IGlobalVariableManager _globalVariableManager;
        private readonly ILogger<DefaultVariableParser> _log;
        /// <summary>
        /// Script limits; each one is applied only when its configured value is set.
        /// </summary>
        private readonly ProtectorNet.ACE.Server.ACELimitsConfig _aceLimits;

        public DefaultVariableParser(ILogger<DefaultVariableParser> log, IGlobalVariableManager globalVariableManager, ProtectorNet.ACE.Server.ACELimitsConfig aceLimits)
        {
            _log = log;
            _globalVariableManager = globalVariableManager;
            _aceLimits = aceLimits;
        }
        /// <summary>
        /// True when the text contains a @{...} placeholder or a @[...] script block anywhere, not
        /// only when the whole text is one.
        /// </summary>
        public bool IsExpression(string val)
        {
            var extPattern = @"\@\[(?<Expression>[\p{IsHebrew}\w\d\’\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=“”\|\!\%\`\<\>\'\$\#\s*]{0,})\]+"; 
            var pattern = @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}";

            return Regex.Match(val, pattern).Success
                   || Regex.Match(val, extPattern).Success;
        }

        /// <summary>
        /// Matches only @[...] script blocks, again anywhere in the text.
        /// </summary>
        public bool IsExtendedExpression(string val)
        {
            var extPattern = @"\@\[(?<Expression>[\p{IsHebrew}\w\d\’\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=“”\|\!\%\`\<\>\'\$\#\s*]{0,})\]+"; 

            return Regex.Match(val, extPattern).Success;
        }

        /// <summary>
        /// Each block runs in a new engine, so blocks cannot see each other's variables. A block
        /// that throws or exceeds a limit is logged and replaced with an empty string.
        /// </summary>
        public string GetExtendedExpressionAsString(IActionContext context, string expression)
        {
            var result = expression;
            var matches = Regex.Matches(expression, @"\@\[(?<Expression>[\p{IsHebrew}\w\d\’\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=“”\|\!\%\`\<\>\'\$\#\s*]{0,})\]+");
            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                // Strips the leading @[ and the final ], so @[1+2] gives 1+2.
                var evalText = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);
                string val = null;

                try
                {
                    // Zero or negative settings leave Jint's own defaults in place. MaxArraySize
                    // is applied for any nonzero value, and string compilation is only ever
                    // switched on here, never off.
                    var engine = new Engine(opts => {
                        if(_aceLimits.Javascript.Timeout > 0) 
                            opts.TimeoutInterval(TimeSpan.FromSeconds(_aceLimits.Javascript.Timeout));
                        if(_aceLimits.Javascript.MemoryLimit > 0) 
                            opts.LimitMemory(_aceLimits.Javascript.MemoryLimit);
                        if(_aceLimits.Javascript.MaxStatements > 0)
                            opts.MaxStatements(_aceLimits.Javascript.MaxStatements);
                        if(_aceLimits.Javascript.MaxRecursionDepth > 0)
                            opts.Constraints.MaxRecursionDepth = _aceLimits.Javascript.MaxRecursionDepth;
                        if(_aceLimits.Javascript.MaxExecutionStackCount > 0)
                            opts.Constraints.MaxExecutionStackCount = _aceLimits.Javascript.MaxExecutionStackCount;
                        if(_aceLimits.Javascript.RegexTimeout > 0)
                            opts.Constraints.RegexTimeout = TimeSpan.FromSeconds(_aceLimits.Javascript.RegexTimeout);
                        if(_aceLimits.Javascript.MaxArraySize != 0)
                            opts.Constraints.MaxArraySize = _aceLimits.Javascript.MaxArraySize;
                        if(_aceLimits.Javascript.StringCompilationAllowed) 
                            opts.StringCompilationAllowed = _aceLimits.Javascript.StringCompilationAllowed;
                    });
                    // The result is converted with ToString, so numbers, booleans and objects all
                    // arrive as text.
                    var r = engine.Evaluate(evalText).ToString();

                    val = r;

                    // If the result looks like an unconverted array, evaluate it again adding 'toString()'
                    if (val.StartsWith("(") && val.EndsWith(")[]"))
                    {
                        // A result of the form (...)[] is the engine's text for an array, so the
                        // whole expression is evaluated again with .toString(); added inside its
                        // last bracket; for example, @[list] becomes @[list.toString();]. The
                        // recursive result is returned directly, in place of any substitutions
                        // already made for other matches.
                        if (expression.EndsWith(";]"))
                            return GetExtendedExpressionAsString(context, expression.Substring(0, expression.Length - 2) + ".toString();]");

                        if (expression.EndsWith("]"))
                            return GetExtendedExpressionAsString(context, expression.Substring(0, expression.Length - 1) + ".toString();]");
                    }
                        
                }
                catch (Exception e)
                {
                    // The inner exception is logged when one exists. val stays null, so the block
                    // is replaced with an empty string.
                    _log.LogError(e.InnerException ?? e, "Exception evaluating Action Plan expression {0}: {1}", evalText, e.Message);
                }

                result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val);
            }

            return result;
        }

        /// <summary>
        /// Returns the raw value behind exactly one @{...} placeholder. It returns null for empty
        /// input, no placeholder, an unknown prefix or a null value. More than one placeholder
        /// throws, and a value that is not a T makes the cast throw.
        /// </summary>
        public async Task<T> GetExpressionAsObject<T>(IActionContext context, string expression) where T : class
        {
            if (string.IsNullOrEmpty(expression))
                return null;

            var matches = Regex.Matches(expression, @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}");

            if (matches.Count == 0)
                return null;

            if (matches.Count > 1)
                throw new InvalidOperationException($"Invalid expression {expression} for object translation. Object materialization is limtied to a single variable in an expression");

            var match = matches[0];
            var variableName = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);
            object val = null;

            // Only LastResult. and Session. names are looked up here, and the prefix is removed
            // before the lookup.
            if (variableName.StartsWith("LastResult.", StringComparison.OrdinalIgnoreCase))
                val = await context.GetLastResultVariable(variableName.Substring("LastResult.".Length));
            else if (variableName.StartsWith("Session.", StringComparison.OrdinalIgnoreCase))
                val = await context.GetSessionVariable(variableName.Substring("Session.".Length));

            if (val != null)
                return (T) val;

            return null;
        }

        /// <summary>
        /// Substitutes every @{Prefix.Name} in one pass, then recurses on the output. With
        /// wrapStringInQuotes set, string values become single-quoted, escaped script literals, so
        /// it's becomes 'it\'s', while number-like strings such as -3.5 stay bare. A name without
        /// one of the four prefixes is left in the text.
        /// </summary>
        public async Task<string> GetExpressionAsString(IActionContext context, string expression, bool wrapStringInQuotes = false, int recursionDepth = 0)
        {
            // This also matches the empty string, so an empty value is inserted without quotes.
            var looksLikeANumberRegex = new Regex(@"^-?\d*(\.\d+)?$");
            if(recursionDepth > Max_Recursion_Depth)
                return expression;

            var result = expression;
            var matches = Regex.Matches(expression, @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}");
            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                // Strips @{ and }, so @{Session.user} gives Session.user; each branch then removes
                // the prefix before the lookup.
                var variableName = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);

                if (variableName.StartsWith("LastResult.", StringComparison.OrdinalIgnoreCase))
                {
                    variableName = variableName.Substring("LastResult.".Length);
                    var val = await context.GetLastResultVariable(variableName);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match(val as string).Success) val = "\'" + EscapeQuotedString(val as string) + "\'";
                    // A null value is replaced by an empty string; other values that are not
                    // strings are inserted through ToString.
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                }
                else if (variableName.StartsWith("Global.", StringComparison.OrdinalIgnoreCase))
                {
                    variableName = variableName.Substring("Global.".Length);
                    // Global values are scoped by the context's tenant and partition.
                    var val = await _globalVariableManager.GetGlobalVariable(context.TenantId, context.PartitionId, variableName);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match(val as string).Success) val = "\'" + EscapeQuotedString(val as string) + "\'";
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                }
                else if (variableName.StartsWith("Session.", StringComparison.OrdinalIgnoreCase))
                {
                    variableName = variableName.Substring("Session.".Length);
                    var val = await context.GetSessionVariable(variableName);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match(val as string).Success) val = "\'" + EscapeQuotedString(val as string) + "\'";
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                }
                else if (variableName.StartsWith("Trigger.", StringComparison.OrdinalIgnoreCase))
                {
                    variableName = variableName.Substring("Trigger.".Length);
                    var val = context.GetTriggerVariable(variableName);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match(val as string).Success) val = "\'" + EscapeQuotedString(val as string) + "\'";
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                }
            }

            // Resolved values may themselves contain placeholders, so another pass runs.
            // IsExpression also matches @[...] blocks and unresolved names, so such text keeps
            // recursing until the depth limit and is then returned as is.
            if (IsExpression(result))
                result = await GetExpressionAsString(context, result, wrapStringInQuotes, recursionDepth + 1);

            return result;
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added later for quotes and line breaks
        /// are not doubled again; a line break becomes the two characters \n.
        /// </summary>
        private static string EscapeQuotedString(string val)
        {
            return val
                .Replace("\\", "\\\\")
                .Replace("\'", "\\\'")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }
    }
}
