/*
 * Links an intermediate key to a database field name, a value type and a caller-supplied
 * validator. It also formats values as literals for the generated predicate text.
 */
using System;

namespace ProtectorNet.NCE.Expressions
{
    public class VariableMapping 
    {
        private readonly Func<string, bool> validate;
        public VariableMapping(string intermediateKey, string databaseKey, Func<string, bool> validate, Type variableType)
        {
            IntermediateKey = intermediateKey;
            DatabaseKey = databaseKey;
            this.validate = validate;
            VariableType = variableType;
        }

        public string IntermediateKey { get; set; }

        public string DatabaseKey { get; set; }

        public Type VariableType { get; set; }

        public string EncodeValue(string value)
        {
            switch (Type.GetTypeCode(VariableType))
            {
                case TypeCode.String:
                    // Backslashes are escaped before quotes, so the backslashes added for quotes
                    // are not doubled again. For example, a"b becomes "a\"b".
                    return $"\"{value.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";
                case TypeCode.Int32:
                    return value;
                default:
                    // Only String and Int32 are handled, so Int64 or UInt32 types throw here.
                    throw new NotSupportedException($"Value type {Type.GetTypeCode(VariableType)} is not supported");
            }
        }

        public bool ValidateValue(string value)
        {
            return validate(value);
        }
    }
}
