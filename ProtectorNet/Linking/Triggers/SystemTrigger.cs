/*
 * System event data. A null admin session yields AdminId 0 and empty names, and StartedOn is taken
 * in UTC, unlike the local times used by the device triggers.
 */
#region

using System;
using ProtectorNet.Auth.Abstract;

#endregion

namespace ProtectorNet.Linking.Triggers
{
	public class SystemTrigger
	{
		public SystemTrigger(IAdminSession session, SystemTriggers triggerType)
		{
			TriggerType = triggerType;
			AdminId = session?.AdministratorId ?? 0;
			AdminFirstName = session?.FirstName ?? "";
			AdminLastName = session?.LastName ?? "";
			StartedOn = DateTime.UtcNow;
		}

		public SystemTriggers TriggerType { get; set; }
		public int AdminId { get; set; }
		public string AdminFirstName { get; set; }
		public string AdminLastName { get; set; }
		public DateTime StartedOn { get; set; }
	}
}
