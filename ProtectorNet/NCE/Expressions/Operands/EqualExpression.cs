/*
 * Renders one variable and its values as a parenthesised OR of comparisons against the mapping's
 * database key. Integer types compare the raw text. Strings are quoted through EncodeValue and
 * match either exactly or as a prefix followed by ':'.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE.Expressions.Operands
{
    public class EqualExpression : BaseExpression
    {
        public EqualExpression(VariableMapping variable, List<string> values) : base(variable, values)
        {
        }

        public override string ToLinqExpression()
        {
            List<string> expressionItemList = new List<string>();
            foreach(string value in Values)
            {
                switch (Type.GetTypeCode(Variable.VariableType))
                {
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64: 
                    case TypeCode.UInt64:
                        // The value text is inserted unquoted. Only the mapping's validator, run
                        // earlier by the parser, limits what it contains.
                        expressionItemList.Add($"{Variable.DatabaseKey} == {value}");
                        break;
                    case TypeCode.String:
                        // Text fields match the value exactly, or as the head of a ':'-joined value
                        // such as "BATTERY_INFO:50:3:1".
                        expressionItemList.Add($"{Variable.DatabaseKey} == {Variable.EncodeValue(value)} || {Variable.DatabaseKey}.StartsWith({Variable.EncodeValue(value + ":")})");
                        break;
                    default:
                        // Other types add no item. If no value yields one, the result is "()".
                        continue;
                }
            }
            // With key Port of type Int32 and values ["80","443"], the result is "(Port == 80 ||
            // Port == 443)".
            return $"({string.Join(" || ", expressionItemList)})";
        }
    }
}
