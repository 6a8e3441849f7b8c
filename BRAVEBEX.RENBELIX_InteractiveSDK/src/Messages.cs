/*
 * Holds the user-facing texts for SDK errors as public static strings, in a class that cannot be
 * instantiated from outside.
 */
using System;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	public class Messages
	{
		#region --- construction / destruction ---

		private Messages()
		{
		}

		#endregion

		#region --- message texts ---

		/// <summary>
		/// Composite format used by InteractiveSdkException: X8 writes the result as eight
		/// uppercase hex digits with leading zeros, so 255 becomes "Result Code: 0x000000FF" and a
		/// negative Int32 shows its two's-complement bit pattern.
		/// </summary>
		public static String ExceptionTextMessage				= "Result Code: 0x{0:X8}";
		public static String CannotCreateProxyObject			= "Cannot create required proxy class object.";
		public static String CannotCreateProxyContainer			= "Cannot create a container for the proxy class object.";
		public static String InvalidInterfacePointer			= "The native C++ interface pointer is invalid.";
		public static String InterfaceIsNotAvailable			= "A required native C++ interface is not available.";
		public static String MissingInterfaceWrapper			= "The required interface wrapper does not exist.";
		public static String NullParameterPointer				= "A pointer parameter is null.";
		public static String MethodExecutionFailure				= "The execution of the native C++ interface's method has failed.";
		public static String CannotGetPropertyValue				= "Cannot get the native C++ interface's property value.";
		public static String CannotSetPropertyValue				= "Cannot set the native C++ interface's property value.";
		/// <summary>
		/// CantInstantiateNativeClass and MissingVitalNativeClass hold the same text, so the
		/// message string alone does not tell the two cases apart.
		/// </summary>
		public static String CantInstantiateNativeClass			= "Cannot instantiate native C++ class.";
		public static String MissingVitalNativeClass			= "Cannot instantiate native C++ class.";
		public static String UnsupportedObjectOrigin			= "Cannot use an externally created object.";

		#endregion
	}
}
