/*
 * Returns an expression-tree filter that keeps doors of none of three door types or, when the flag
 * is false, only those types.
 */
using System;
using System.Linq.Expressions;

namespace ProtectorNet.Db
{
	public static class DoorCapabilities
	{
		public static Expression<Func<DoorBase, bool>> SupportsDoorSchedules(bool supported = true)
		{
			if (supported)
			{
				return d =>
					   !(d is EvoSaffireLockset) // exclusion rule #1
					   && !(d is UnmanagedDoor) // exclusion rule #2
					   && !(d is MonitoredDoor); // exclusion rule #3
			}
			else
				return d =>
					   (d is EvoSaffireLockset) // inclusion rule #1
					   || (d is UnmanagedDoor) // inclusion rule #2
					   || (d is MonitoredDoor); // inclusion rule #3
		}

	}
}
