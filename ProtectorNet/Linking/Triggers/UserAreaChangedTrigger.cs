/*
 * Event data for a change of area for a user. It holds the user id, the area id and name, and
 * Operation set to AreaChanged; no partition or administrator is recorded.
 */
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers {
	public class UserAreaChangedTrigger {
		public UserAreaChangedTrigger(Guid tenantId, int partitionId, User user, int areaId, string areaName)
		{
			UserId = user.Id;
			AreaId = areaId;
			AreaName = areaName;
			Operation = UserDbTriggers.AreaChanged;
		}

		public int UserId { get; }
		public int AreaId { get; }
		public string AreaName { get; }
		public UserDbTriggers Operation { get; }
	}
}
