/*
 * Declares the attribute that records nullable annotations as flag bytes. It is internal to this
 * assembly, and the C# compiler finds it by its full name.
 */
#nullable enable
using System;
using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Hidden from editor completion. It may be applied once to classes, members, parameters,
    /// return values and generic parameters.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        // Stores the byte[] that holds the C# 8 nullable flags.
        public readonly byte[] NullableFlags;

        // Initializes the attribute from a single byte value.
        public NullableAttribute(byte value) => NullableFlags = new byte[] { value };

        // Initializes the attribute from a full byte[].
        public NullableAttribute(byte[] value) => NullableFlags = value;
    }
}
