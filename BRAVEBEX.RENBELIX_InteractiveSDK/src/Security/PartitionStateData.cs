using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IPartitionStateData interface
    /// </summary>
    internal class PartitionStateData : PartitionStateDataNativeBase, IPartitionStateData
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrPartitionStateData">Pointer to native implementation of IPartitionStateData
        /// interface</param>
        public unsafe PartitionStateData(RENBELIX_IPartitionStateData* ptrPartitionStateData) : base(ptrPartitionStateData)
		{
		}
    }
}
