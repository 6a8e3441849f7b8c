using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of Access Code functionality
    /// </summary>
    internal class AccessCode : AccessCodeContainerBase, IAccessCode
    {
        /// <summary>
        /// Refreshes the user profile
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Forwards this object's native pointer and the caller's credentials to
            // SecurityHelper; the returned IRequestResult carries the outcome.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
