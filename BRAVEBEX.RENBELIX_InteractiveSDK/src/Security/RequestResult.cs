/*
 * Managed request result object whose constructor passes the native request result pointer to
 * NativeRequestResultBase; it adds no members of its own.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
	internal class RequestResult : NativeRequestResultBase, IRequestResult
	{
		#region --- construction / destruction ---

		public unsafe RequestResult(RENBELIX_IRequestResult* ptrRequestResult) :
			base(ptrRequestResult)
		{
		}

		#endregion
	}
}
