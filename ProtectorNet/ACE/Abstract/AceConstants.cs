/*
 * Regex patterns: @{Door.Name} captures Door.Name as VariableName, and an @[...] block captures
 * its body as Expression.
 */
namespace ProtectorNet.ACE.Abstract
{
    public static  class AceConstants
    {
        public const string variableExpression = @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}";
        public const string extendedExpression = @"\@\[(?<Expression>[\p{IsHebrew}\w\d\’\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=“”\|\!\%\`\<\>\'\$\#\s*]{0,})\]+";
    }
}
