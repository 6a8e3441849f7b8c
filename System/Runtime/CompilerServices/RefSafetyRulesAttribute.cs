/*
 * Records, once per module, which version of the ref-safety rules applies, kept in the read-only
 * Version field.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) => this.Version = version;
    }
}
