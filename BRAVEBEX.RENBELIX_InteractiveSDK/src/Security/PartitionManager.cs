using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IPartitionManager interface
    /// </summary>
    internal class PartitionManager : PartitionManagerNativeBase, IPartitionManager
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrPartitionManager">Pointer to native implementation of IPartitionManager
        /// interface</param>
        public unsafe PartitionManager(RENBELIX_IPartitionManager* ptrPartitionManager) : base(ptrPartitionManager)
		{
		}
        /// <summary>
        /// Refreshes the partition manager
        /// </summary>
        /// <param name="clsCredentials">Access credentials for security management operations</param>
        /// <returns>Object implementing IRequestResult interface to get detailed information regarding the
        /// requested operation</returns>
        public unsafe virtual IRequestResult  Refresh (IAccessCredentials clsCredentials)
        {
            // Acts through m_ptrInterface, so call it while the object is undisposed. The caller's
            // credentials go to SecurityHelper as given, and its result is returned.
            return ( SecurityHelper.Refresh (m_ptrInterface, clsCredentials) );
        }
    }
}
