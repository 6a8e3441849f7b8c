/*
 * Event data for an update to a user, built like the add and delete triggers but with Operation
 * set to Updated and the caller's update type text and id.
 */
using System;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	public class UpdateDbUserTrigger {
		public UpdateDbUserTrigger(Guid tenantId, int partitionId, User user, IAdminSession session, string opType, Int32? opId)
		{
			UserId = user.Id;
			PartitionId = partitionId;
			Operation = UserDbTriggers.Updated;
			AdminId = session.AdministratorId;
			AdminFirstName = session.FirstName;
			AdminLastName = session.LastName;
			UpdateType = opType;
			// A null opId is stored as 0, so a stored 0 cannot be told apart from having no id.
			UpdateId = opId.GetValueOrDefault();
		}

		public int UserId { get; }
		public int PartitionId { get; }
		public UserDbTriggers Operation { get; }
		public string UpdateType { get; set; }
		public int UpdateId { get; set; }
		public int AdminId { get; set; }
		public string AdminFirstName { get; set; }
		public string AdminLastName { get; set; }
	}
}
