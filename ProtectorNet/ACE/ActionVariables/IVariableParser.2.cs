/*
 * Evaluates expression strings against an action context, either as text or as a reference-typed
 * object, and tests whether a string is a plain or an extended expression. Only
 * extended-expression evaluation is synchronous.
 */
using ProtectorNet.ACE.Abstract;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.ActionVariables
{
    public interface IVariableParser
    {
        Task<string> GetExpressionAsString(IActionContext context, string expression, bool wrapStringInQuotes = false, int recursionDepth = 0);
        Task<T> GetExpressionAsObject<T>(IActionContext context, string expression) where T : class;
        string GetExtendedExpressionAsString(IActionContext context, string expression);
        bool IsExtendedExpression(string val);
        bool IsExpression(string val);
    }
}
