/*
 * Defines the two attributes the C# compiler uses to record nullable reference annotations,
 * declared internally so the assembly carries its own copies.
 */
#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
	[System.AttributeUsage(
		System.AttributeTargets.Class
		| System.AttributeTargets.Property
		| System.AttributeTargets.Field
		| System.AttributeTargets.Event
		| System.AttributeTargets.Parameter
		| System.AttributeTargets.ReturnValue
		| System.AttributeTargets.GenericParameter,
		AllowMultiple = false,
		Inherited = false
	)]
	internal sealed class NullableAttribute : Attribute
	{
		public readonly byte[] NullableFlags;

		/// <summary>
		/// The single-byte form is wrapped in a one-element array, so NullableFlags has the same
		/// shape whichever constructor is used.
		/// </summary>
		public NullableAttribute(byte e) => NullableFlags = new byte[] { e };

		/// <summary>
		/// Stores the caller's array reference itself rather than a copy.
		/// </summary>
		public NullableAttribute(byte[] e) => NullableFlags = e;
	}
	
	[System.AttributeUsage(
		System.AttributeTargets.Class
		| System.AttributeTargets.Struct
		| System.AttributeTargets.Method
		| System.AttributeTargets.Interface
		| System.AttributeTargets.Delegate,
		AllowMultiple = false,
		Inherited = false
	)]	
	internal sealed class NullableContextAttribute : Attribute
	{
		public readonly byte Flag;

		public NullableContextAttribute(byte e) => Flag = e;
	}
}
