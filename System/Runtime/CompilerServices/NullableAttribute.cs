/*
 * Records nullability annotations as bytes on the targets listed in its usage, with at most one
 * attribute per target. The single-byte constructor wraps its flag in a one-element array, so flag
 * 1 gives NullableFlags {1}.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter |
        AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag) => NullableFlags = new byte[] { flag };

        public NullableAttribute(byte[] flags) => NullableFlags = flags;
    }
}
