using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IVirtualZoneStatus interface
    /// </summary>
    internal class VirtualZoneStatus : VirtualZoneStatusNativeBase, IVirtualZoneStatus
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrVirtualZoneStatus">Pointer to native implementation of IVirtualZoneStatus
        /// interface</param>
        public unsafe VirtualZoneStatus(RENBELIX_IVirtualZoneStatus* ptrVirtualZoneStatus) : base(ptrVirtualZoneStatus)
		{
		}
        /// <summary>
        /// Refreshes the virtual zone status container
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Works on the native status interface held in m_ptrInterface, so it is meant for an
            // undisposed object. SecurityHelper receives the credentials as given.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
