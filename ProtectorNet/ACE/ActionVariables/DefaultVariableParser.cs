/*
 * Resolves placeholders in action plan text. @{Prefix.Name} placeholders are fetched by prefix
 * from the last result, session, trigger or global variables and spliced in, with further passes
 * while placeholders remain. @[...] placeholders are run as JavaScript on a fresh Jint engine and
 * replaced by the text of the completion value. A single @{...} placeholder can instead be
 * returned as a typed object.
 */
using System;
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
        /// Highest recursion depth that is still substituted, so depths 0 through 3 give four
        /// passes before the text comes back unchanged.
        /// </summary>
        public const int Max_Recursion_Depth = 3;
        private readonly IGlobalVariableManager _globalVariableManager;
        private readonly ILogger<DefaultVariableParser> _log;

        public DefaultVariableParser(ILogger<DefaultVariableParser> log, IGlobalVariableManager globalVariableManager)
        {
            _log = log;
            _globalVariableManager = globalVariableManager;
        }

        public bool IsExpression(string val)
        { 
            // True when the text holds either a @{...} variable placeholder or a @[...] script
            // placeholder anywhere in it.
            return Regex.Match(val, @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}").Success || 
                    Regex.Match(val, @"\@\[(?<Expression>[\p{IsHebrew}\w\d\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=\|\!\%\`\<\>\'\s*]{0,})\]+").Success;
        }

        public bool IsExtendedExpression(string val)
        {
            return Regex.Match(val, @"\@\[(?<Expression>[\p{IsHebrew}\w\d\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=\|\!\%\`\<\>\'\s*]{0,})\]+").Success;
        }

        /// <summary>
        /// Each script placeholder is evaluated on its own engine, so no variables carry over
        /// between placeholders. A script that throws is logged, and its placeholder is replaced
        /// with nothing.
        /// </summary>
        public string GetExtendedExpressionAsString(IActionContext context, string expression) 
        {
            var result = expression;
            var matches = Regex.Matches(expression, @"\@\[(?<Expression>[\p{IsHebrew}\w\d\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=\|\!\%\`\<\>\'\s*]{0,})\]+");
            for(int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                // Cuts the leading "@[" and the last character: for "@[1+2]" (length 6) this is
                // Substring(2, 3), giving "1+2".
                var expr = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);

                string val = null;
                
                try {
                    var professor = new Engine()
                        .Execute(expr);
                        
                    val = professor.GetCompletionValue().ToString();
                } catch(Exception e) {
                    _log.LogError(e.InnerException ?? e, "Exception evaluating Action Plan expression {0}: {1}", expr, e.Message);
                }

                result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns null for empty text or text with no @{...} placeholder, and throws when there
        /// are two or more. Only the LastResult and Session prefixes resolve here; any other prefix
        /// gives null.
        /// </summary>
        public async Task<T> GetExpressionAsObject<T>(IActionContext context, string expression) where T: class
        {
            if (String.IsNullOrEmpty(expression))
                return null;

            var matches = Regex.Matches(expression, @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}");
            if (matches.Count == 0)
                return null;

            if (matches.Count > 1)
                throw new InvalidOperationException($"Invalid expression {expression} for object translation. Object materialization is limtied to a single variable in an expression");

            var match = matches[0];
            var expr = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);
            object val = null;

            if (expr.StartsWith("LastResult.", StringComparison.CurrentCultureIgnoreCase))
                val = await context.GetLastResultVariable(expr);
            else if (expr.StartsWith("Session.", StringComparison.CurrentCultureIgnoreCase))
                val = await context.GetSessionVariable(expr);
            
            // A found value whose type isn't T makes this cast throw InvalidCastException.
            if (val != null)
                return (T)val;
            else
                return null;
        }

        /// <summary>
        /// Runs one pass over all @{...} placeholders, then calls itself on the result if any
        /// placeholder is still present. That includes a @[...] one, which this method never
        /// replaces. Placeholders with an unknown prefix stay in the text.
        /// </summary>
        public async Task<string> GetExpressionAsString(IActionContext context, string expression, bool wrapStringInQuotes = false, int recursionDepth = 0)
        {
            // Decides which strings count as numbers and skip quoting: "-12.5" and "7" match,
            // while "1e5" and "12a" don't.
            var looksLikeANumberRegex = new Regex(@"^-?\d*(\.\d+)?$");
            if(recursionDepth > Max_Recursion_Depth)
                return expression;

            var result = expression;
            var matches = Regex.Matches(expression, @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}");
            for(int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                var expr = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);

                if(expr.StartsWith("LastResult.", StringComparison.CurrentCultureIgnoreCase)) {
                    expr = expr.Substring("LastResult.".Length);
                    var val = await context.GetLastResultVariable(expr);
                    // Quoting applies only to string values when wrapStringInQuotes is set, and it
                    // makes a single-quoted literal. Backslashes are doubled before quotes are
                    // escaped, because the other order would double the backslash added for each
                    // quote. Example: a\b's becomes 'a\\b\'s'.
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match((string)val).Success)
                        val = "'" + val?.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                    // A null value removes the placeholder; any other value uses its ToString
                    // text.
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                } else if(expr.StartsWith("Global.", StringComparison.CurrentCultureIgnoreCase)) {
                    expr = expr.Substring(("Global.".Length));
                    var val = await _globalVariableManager.GetGlobalVariable(context.TenantId, context.PartitionId, expr);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match((string)val).Success)
                        val = "'" + val?.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                } else if(expr.StartsWith("Session.", StringComparison.CurrentCultureIgnoreCase)) {
                    expr = expr.Substring(("Session.".Length));
                    var val = await context.GetSessionVariable(expr);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match((string)val).Success)
                        val = "'" + val?.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                } else if(expr.StartsWith("Trigger.", StringComparison.CurrentCultureIgnoreCase)) {
                    expr = expr.Substring(("Trigger.".Length));
                    var val = context.GetTriggerVariable(expr);
                    if (val is string && wrapStringInQuotes && !looksLikeANumberRegex.Match((string)val).Success)
                        val = "'" + val?.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                    result = result.ReplaceFirst(match.Value, val == null ? string.Empty : val.ToString());
                }
            }

            // Recurses with depth + 1 so that values which themselves hold placeholders get
            // resolved. The Max_Recursion_Depth check above stops values that refer back to
            // themselves.
            if(IsExpression(result))
                result = await GetExpressionAsString(context, result, wrapStringInQuotes, recursionDepth + 1);

            return result;
        }
    }
}
