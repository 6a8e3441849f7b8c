using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IAccessCodeManager interface
    /// </summary>
    internal class AccessCodeManager : AccessCodeManagerNativeBase, IAccessCodeManager
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrAccessCodeManager">Pointer to native implementation of IAccessCodeManager
        /// interface</param>
        public unsafe AccessCodeManager(RENBELIX_IAccessCodeManager* ptrAccessCodeManager) : base(ptrAccessCodeManager)
		{
		}
        /// <summary>
        /// Refreshes the access code manager
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // The refresh acts through m_ptrInterface, so it belongs before Dispose releases the
            // native interface. Success or failure is reported through the returned
            // IRequestResult.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
