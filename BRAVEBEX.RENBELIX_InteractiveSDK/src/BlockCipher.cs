using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal partial class BlockCipher : NativeBlockCipherBase, IBlockCipher
	{
		#region --- construction / destruction ---

		public unsafe BlockCipher(RENBELIX_IBlockCipher* ptrCipher) :
			base(ptrCipher)
		{
		}

		#endregion

		#region --- helper methods ---

		/// <summary>
		/// Rounds numSize up to a multiple of BlockSize. Returns 0 when either value is zero.
		/// </summary>
		private uint GetAlignedSize(uint numSize)
		{
			uint numCipherSize = BlockSize;

			// check for valid and positive parameters
			if (0 < numSize && 0 < numCipherSize)
			{
				// compute remainder
				uint numRemainder = numSize % numCipherSize;

				// is the size already aligned?
				if (0 < numRemainder)
				{
					// Example: size 20 with block 16 gives remainder 4, so 16 - 4 + 20 = 32.
					numSize = numCipherSize - numRemainder + numSize;
				}

				// return aligned number
				return numSize;
			}
			else
			{
				// invalid parameter
				return 0;
			}
		}

		#endregion
	}
}
