using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IVirtualKeypadManager interface
    /// </summary>
    internal class VirtualKeypadManager : VirtualKeypadManagerNativeBase, IVirtualKeypadManager
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrVirtualKeypadManager">Pointer to native implementation of IVirtualKeypadManager
        /// interface</param>
        public unsafe VirtualKeypadManager(RENBELIX_IVirtualKeypadManager* ptrVirtualKeypadManager) : base(ptrVirtualKeypadManager)
		{
		}
        /// <summary>
        /// Refreshes the virtual keypad manager
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Forwards the keypad manager's native pointer and the supplied credentials to
            // SecurityHelper. Call it before Dispose, which releases that pointer through
            // ReleaseInterface.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
