/*
 * Login request in which only UserName and Password are required. The same model therefore accepts
 * a plain password attempt or one that also carries a TOTP code, a new password or a token.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class LoginModel
	{
		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		public string UserName { get; set; }

		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[DataType(DataType.Password)]
		public string Password { get; set; }

		public string TOTPCode { get; set; }

		public string NewPassword { get; set; }

		public string Token { get; set; }
	}
}
