/*
 * Declares an internal attribute, used once per module, that records which version of the
 * ref-safety rules applies.
 */
#nullable enable
using System.Diagnostics;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Readonly, so it is fixed when the attribute is constructed.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            this.Version = version;
        }
    }
}
