using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IAccessCodeAttributes interface
    /// </summary>
    internal class AccessCodeAttributes : AccessCodeAttributesNativeBase, IAccessCodeAttributes
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrAccessCodeAttributes">Pointer to native implementation of IAccessCodeAttributes
        /// interface</param>
        public unsafe AccessCodeAttributes(RENBELIX_IAccessCodeAttributes* ptrAccessCodeAttributes) : base(ptrAccessCodeAttributes)
		{
		}
        /// <summary>
        /// Refreshes the factory managed access code attribute container
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Depends on m_ptrInterface still holding the attributes interface; once Dispose has
            // called ReleaseInterface, refreshing is no longer meant to happen. The credentials
            // pass straight through.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
