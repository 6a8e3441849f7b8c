/*
 * Declares an empty, sealed, internal attribute class with no members.
 */
#nullable enable

#pragma warning disable

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
