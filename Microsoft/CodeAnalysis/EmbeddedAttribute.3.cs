/*
 * Declares an empty, sealed, internal marker attribute that may appear once on any target and is
 * not inherited.
 */
#nullable enable
namespace Microsoft.CodeAnalysis
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
