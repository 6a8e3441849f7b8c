/*
 * Managed access credentials object that only forwards its native RENBELIX_IAccessCredentials
 * pointer to NativeAccessCredentialsBase and adds nothing else.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
	internal class AccessCredentials : NativeAccessCredentialsBase, IAccessCredentials
	{
		#region --- construction / destruction ---

		public unsafe AccessCredentials(RENBELIX_IAccessCredentials* ptrAccessCredentials) :
			base(ptrAccessCredentials)
		{
		}

		#endregion
	}
}
