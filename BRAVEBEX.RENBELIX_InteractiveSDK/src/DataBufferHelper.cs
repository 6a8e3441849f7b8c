/*
 * Copies native byte buffers into managed arrays and caches a byte-order flag once per type.
 */
using System;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal class DataBufferHelper
	{
		#region --- construction / destruction ---

		private DataBufferHelper()
		{
		}

		#endregion

		#region --- public methods ---

		public static unsafe byte[] DataToByteArray(byte* bufData, uint numSize)
		{
			// A null pointer or a zero size yields a new empty array rather than null, so callers
			// can read Length without a null check; otherwise exactly numSize bytes are copied.
			if ((IntPtr)0 != (IntPtr)bufData && 0 < numSize)
			{
				byte[] bufReturn = new byte[numSize];

				System.Runtime.InteropServices.Marshal.Copy((IntPtr)bufData, bufReturn, 0, (int)numSize);

				return bufReturn;
			}
			else
			{
				return new byte[0];
			}
		}

		#endregion

		#region --- private variables ---

		private static int IsLittleEndian = NativeModule.IsLittleEndian();

		#endregion
	}
}
