/*
 * Non-instantiable helper that caches NativeModule.IsLittleEndian() in a static field when the
 * type is initialised.
 */
namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal class TextStringHelper
	{
		#region --- construction / destruction ---

		private TextStringHelper()
		{
		}

		#endregion

		#region --- private variables ---

		private static int IsLittleEndian = NativeModule.IsLittleEndian();

		#endregion
	}
}
