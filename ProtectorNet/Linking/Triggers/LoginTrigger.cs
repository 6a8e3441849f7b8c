/*
 * Administrator login and session event data. It holds the event kind from LoginTriggers and a
 * snapshot of the administrator's id, names, username and authentication method.
 */
using System;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	public enum LoginTriggers : byte
	{
		LoginSuccess,
		LoginFailure,
		LoginDisabled,
		Logout,
		SessionTerminatedByServer,
		SessionTerminatedByClient,
		SessionTimeout
	}

	public class LoginTrigger
	{
		public LoginTrigger(LoginTriggers type, Administrator admin)
		{
			TriggerType = type;
			AdminId = admin.Id;
			AdminFirstName = admin.FirstName;
			AdminLastName = admin.LastName;
			// Username falls back to an empty string when the administrator has no credentials or
			// no username.
			Username = admin.Credentials?.Username ?? string.Empty;
			StartedOn = DateTime.Now;
			LDAPLogin = admin.AuthenticationMethod == AuthenticationMethod.Ldap;
		}

		public LoginTriggers TriggerType { get; set; }
		public int AdminId { get; set; }
		public string AdminFirstName { get; set; }
		public string AdminLastName { get; set; }
		public string Username { get; set; }
		public DateTime StartedOn { get; set; }
		public bool LDAPLogin { get; set; }
	}
}
