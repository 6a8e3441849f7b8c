using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
	internal class Partition : PartitionWithContainer, IPartition
	{
		#region --- IPartition implementation ---

		/// <summary>
		/// Refreshes the partition object's internal data structures with current partition data values from the respective device.
		/// </summary>
		/// <param name="clsCredentials">The credentials to be used to refresh the vital data of the object.</param>
		/// <returns>A state object that can be used to determine the state of the operation.</returns>
		public virtual unsafe IRequestResult Refresh(IAccessCredentials clsCredentials)
		{
			// Delegates to SecurityHelper with the native interface pointer rather than this
			// wrapper, so the refresh depends on that pointer still being held.
			return SecurityHelper.RefreshPartition(this.m_ptrInterface, clsCredentials);
		}

		#endregion
	}
}
