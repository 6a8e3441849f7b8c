/*
 * Declares an internal attribute holding one flag byte that sets the default nullable context for
 * a type, method, interface or delegate.
 */
#nullable enable
using System.Diagnostics;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            Flag = b;
        }
    }
}
