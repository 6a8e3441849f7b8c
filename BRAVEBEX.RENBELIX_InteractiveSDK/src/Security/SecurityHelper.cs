/*
 * Holder for static helpers; the private constructor prevents instances from being created
 * elsewhere.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
	internal class SecurityHelper
	{
		private SecurityHelper()
		{
		}
	}
}
