/*
 * Event data for a user added to the database: the user id, the partition, the Added operation,
 * and the id and names of the administrator from the given session.
 */
using System;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	public class AddDbUserTrigger
	{
		public AddDbUserTrigger(Guid tenantId, int partitionId, User user, IAdminSession session)
		{
			UserId = user.Id;
			PartitionId = partitionId;
			Operation = UserDbTriggers.Added;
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
