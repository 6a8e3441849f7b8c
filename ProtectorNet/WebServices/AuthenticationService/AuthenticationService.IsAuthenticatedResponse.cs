/*
 * Tells the client whether the current request is authenticated, along with a status.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class IsAuthenticatedResponse
	{
		public ResponseStatus ResponseStatus { get; set; }

		public bool Authenticated { get; set; }
	}
}
