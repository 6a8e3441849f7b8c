/*
 * Regex patterns for @{name} variable references and @[...] extended expressions, each capturing
 * its inner text in a named group.
 */
namespace ProtectorNet.ACE.Abstract {
    public static class AceConstants
    {
        public const string variableExpression = @"\@\{(?<VariableName>[\w\d\-\s\.\[\]]{0,})\}";
        public const string extendedExpression = @"\@\[(?<Expression>[\p{IsHebrew}\w\d\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\?\\\:\;\&\=\|\!\%\`\<\>\'\s*]{0,})\]+";
    }
}
