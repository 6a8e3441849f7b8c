/*
 * Successful login result. The constructor requires the username, and the session id and referrer
 * URL are set separately.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class LoginSuccessResponse
	{
		public string SessionId { get; set; }
		public string UserName	{ get; set; }
		public string ReferrerUrl { get; set; }

		public LoginSuccessResponse(string username) => UserName = username;
	}
}
