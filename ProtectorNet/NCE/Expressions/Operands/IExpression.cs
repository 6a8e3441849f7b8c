/*
 * Contract for a parsed clause: its mapping, its values and its rendered predicate text.
 */
using System.Collections.Generic;

namespace ProtectorNet.NCE.Expressions.Operands
{
    public interface IExpression
    {
        VariableMapping Variable { get; }

        List<string> Values { get; }

        string ToLinqExpression();
    }
}
