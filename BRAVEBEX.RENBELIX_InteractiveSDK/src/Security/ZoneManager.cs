using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IZoneManager interface
    /// </summary>
    internal class ZoneManager : ZoneManagerNativeBase, IZoneManager
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrZoneManager">Pointer to native implementation of IZoneManager
        /// interface</param>
        public unsafe ZoneManager(RENBELIX_IZoneManager* ptrZoneManager) : base(ptrZoneManager)
		{
		}
        /// <summary>
        /// Refreshes the factory managed zone attribute container
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Uses the same SecurityHelper.Refresh entry as the other containers, passing this
            // manager's native pointer and the given credentials unchanged in order.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
