using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IZoneAttributes interface
    /// </summary>
    internal class ZoneAttributes : ZoneAttributesNativeBase, IZoneAttributes
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrZoneAttributes">Pointer to native implementation of IZoneAttributes
        /// interface</param>
        public unsafe ZoneAttributes(RENBELIX_IZoneAttributes* ptrZoneAttributes) : base(ptrZoneAttributes)
		{
		}
        /// <summary>
        /// Refreshes the zone attribute container
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Passes this container's native pointer and the credentials to
            // SecurityHelper.Refresh. Valid only until Dispose calls ReleaseInterface on that
            // pointer.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
