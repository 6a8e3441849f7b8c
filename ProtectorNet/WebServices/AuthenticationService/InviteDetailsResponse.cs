/*
 * Details shown for an invited administrator: name, language and the password requirements the new
 * password must meet.
 */
using ProtectorNet.WebAPI.Controllers.AdministratorService;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class InviteDetailsResponse
	{
		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Language { get; set; }

		public PasswordReqs PasswordReqs { get; set; }
	}
}
