/*
 * Abstract base for clause nodes, holding the variable mapping and its values. It also has a
 * factory that picks the concrete node from an operator string. The parser always passes "=", so
 * it always gets an EqualExpression.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE.Expressions.Operands
{
    public abstract class BaseExpression : IExpression
    {
        public BaseExpression(VariableMapping variable, List<string> values)
        {
            Variable = variable;
            Values = values;
        }

        public VariableMapping Variable { get; protected set; }

        public List<string> Values { get; protected set; }

        public abstract string ToLinqExpression();

        public static IExpression Parse(VariableMapping variable, string operand, List<string> values)
        {
            switch(operand)
            {
                case "=":
                    return new EqualExpression(variable, values);
                default:
                    // Any operator other than "=" throws ArgumentException.
                    throw new ArgumentException($"Invalid operand ${operand} given for {variable.IntermediateKey}");
            }
        }
    }
}
