/*
 * Managed protocol data object built on NativeProtocolDataBase from a native pointer; its RawData
 * getter returns default(byte[]), which is null, so callers must allow for a null array.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal class ProtocolData : NativeProtocolDataBase, IProtocolData
	{
		#region --- construction / destruction ---

		public unsafe ProtocolData(RENBELIX_IProtocolData* ptrProtocolData) :
			base(ptrProtocolData)
		{
		}

		#endregion

		#region --- public members ---

		public virtual byte[] RawData
		{
			get { return default(byte[]); }
		}

		#endregion
	}
}
