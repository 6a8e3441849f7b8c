using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of Virtual Zone functionality
    /// </summary>
    internal class VirtualZone : VirtualZoneBase, IVirtualZone
    {
        /// <summary>
        /// Refreshes the virtual zone
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult Refresh(IAccessCredentials clsCredentials)
        {
            // Hands m_ptrInterface and the credentials straight to SecurityHelper.Refresh and
            // returns whatever result object it produces.
            return (SecurityHelper.Refresh(m_ptrInterface, clsCredentials));
        }
    }
}
