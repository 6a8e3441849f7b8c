/*
 * Lists the OAuth sign-in choices. The list starts empty, so a response with no providers carries
 * an empty list rather than null.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class AuthOptionsResponse
	{
		public List<OAuthOption> OAuth { get; set; } = new List<OAuthOption>();
	}

	public class OAuthOption
	{
		public string Name { get; set; }

		public string Icon { get; set; }

		public string URL { get; set; }
	}
}
