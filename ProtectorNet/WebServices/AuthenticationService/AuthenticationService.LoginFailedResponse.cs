/*
 * Failed login result. Both constructors set the status to the generic AuthFailure code and
 * message. The TFAMethod constructor also sets TFARequired, so a non-null TFARequired tells the
 * client a second factor is needed. PasswordExpired, PasswordReqs and AssertionOptions are left
 * for the caller to fill in.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.AdministratorService;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class LoginFailedResponse
	{
		public LoginFailedResponse()
		{
			ResponseStatus = new ResponseStatus
			{
				ErrorCode = Validation.AuthFailure,
				Message = Validation.AuthFailure,
			};
		}

		public LoginFailedResponse(TFAMethod method)
		{
			TFARequired = method;
			ResponseStatus = new ResponseStatus
			{
				ErrorCode = Validation.AuthFailure,
				Message = Validation.AuthFailure,
			};
		}

		public ResponseStatus ResponseStatus { get; set; }

		public TFAMethod? TFARequired { get; set; }

		public bool PasswordExpired { get; set; }

		public PasswordReqs PasswordReqs { get; set; }

		public string AssertionOptions { get; set; }
	}
}
