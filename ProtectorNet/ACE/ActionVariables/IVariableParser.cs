/*
 * Evaluates expressions against an action context, either as a string or as a reference type.
 * IsExpression and IsExtendedExpression test whether a given string is one.
 */
using ProtectorNet.ACE.Abstract;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.ActionVariables
{
    public interface IVariableParser
    {
        Task<string> GetExpressionAsString(IActionContext context, string expression, bool wrapStringInQuotes = false,int recursionDepth=0);
        Task<T> GetExpressionAsObject<T>(IActionContext context, string expression) where T : class;
        string GetExtendedExpressionAsString(IActionContext context, string expression);
        bool IsExtendedExpression(string val);

        bool IsExpression(string val);
    }
}
