/*
 * Turns an intermediate filter string of '&'-separated clauses, each a key and a comma-separated
 * value list, into predicate text. Each key is looked up in the mappings given to the constructor.
 * Each value is checked by that mapping's validator, and an expression object is built for the
 * clause. The rendered clauses are then joined with " && ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.NCE.Expressions.Operands;

namespace ProtectorNet.NCE.Expressions
{
    public class ExpressionParser
    {
        private readonly Dictionary<string, VariableMapping> mappings;

        // Username=abc,def&RemoteIP=192.168.0.1,192.168.0.29
        private readonly char EXPRESSION_SEPERATOR = '&';
        private readonly char KEY_SEPERATOR = '=';

        public ExpressionParser(List<VariableMapping> mappings)
        {
            // Keys must be unique, because ToDictionary throws on a duplicate IntermediateKey.
            this.mappings = mappings.ToDictionary(e => e.IntermediateKey, e => e);
        }

        public string Parse(string intermediateExpression)
        {
            // Null or empty input gives an empty string rather than an exception.
            if (string.IsNullOrEmpty(intermediateExpression))
                return string.Empty;

            List<IExpression> expressionList = new List<IExpression>();
            string[] expressions = intermediateExpression.Split(EXPRESSION_SEPERATOR);

            foreach (string expression in expressions)
            {
                string[] expressionParts = expression.Split(KEY_SEPERATOR);

                // Both "a=b=c" (3 parts) and a bare "Username" (1 part) are rejected. A trailing
                // '&' leaves an empty clause, which is rejected the same way.
                if (expressionParts.Length != 2)
                    throw new ArgumentException($"Expecting {expression} to contain 2 values, recieved {expressionParts.Length}");
                
                if (!mappings.TryGetValue(expressionParts[0], out VariableMapping? variable))
                    throw new ArgumentException($"Invalid variable key '{expressionParts[0]}'");

                string[] variableValues = expressionParts[1].Split(',');
                // A single invalid value rejects the whole input, so no partial result is
                // returned.
                foreach (string variableValue in variableValues)
                    if (!variable.ValidateValue(variableValue))
                        throw new ArgumentOutOfRangeException($"Invalid value given for variable {variable.IntermediateKey}");

                expressionList.Add(BaseExpression.Parse(variable, "=", variableValues.ToList()));
            }

            // Example: "Username=abc,def&RemoteIP=1" becomes "(Username == \"abc\" ||
            // Username.StartsWith(\"abc:\") || ...) && (...)".
            return string.Join(" && ", expressionList.Select(e => e.ToLinqExpression()));
        }
    }
}
