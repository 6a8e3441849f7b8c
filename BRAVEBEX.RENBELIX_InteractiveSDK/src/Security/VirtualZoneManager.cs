using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IVirtualZoneManager interface
    /// </summary>
    internal class VirtualZoneManager : VirtualZoneManagerNativeBase, IVirtualZoneManager
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrVirtualZoneManager">Pointer to native implementation of IVirtualZoneManager
        /// interface</param>
        public unsafe VirtualZoneManager(RENBELIX_IVirtualZoneManager* ptrVirtualZoneManager) : base(ptrVirtualZoneManager)
		{
		}
        /// <summary>
        /// Refreshes the virtual zone manager
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Needs the native interface still held in m_ptrInterface, which Dispose releases.
            // Credentials are forwarded as given, and the IRequestResult from SecurityHelper is
            // returned.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
