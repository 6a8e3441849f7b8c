/*
 * Managed LicenseManager that adds no behaviour of its own and passes the native license manager
 * pointer straight to NativeLicenseManagerBase.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal class LicenseManager : NativeLicenseManagerBase, ILicenseManager
	{
		#region --- construction / destruction ---

		public unsafe LicenseManager(RENBELIX_ILicenseManager* ptrLicenseManager) :
			base(ptrLicenseManager)
		{
		}

		#endregion
	}
}
