/*
 * Event data for a user deleted from the database: the user id, the partition, the Deleted
 * operation, and the id and names of the administrator from the given session.
 */
using System;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	public class DeleteDbUserTrigger {
		public DeleteDbUserTrigger(Guid tenantId, int partitionId, User user, IAdminSession session)
		{
			UserId = user.Id;
			PartitionId = partitionId;
			Operation = UserDbTriggers.Deleted;
			AdminId = session.AdministratorId;
			AdminFirstName = session.FirstName;
			AdminLastName = session.LastName;
		}

		public int UserId { get; }
		public int PartitionId { get; }
		public UserDbTriggers Operation { get; }
		public int AdminId { get; set; }
		public string AdminFirstName { get; set; }
		public string AdminLastName { get; set; }
	}
}
