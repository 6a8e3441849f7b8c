/*
 * Request models for the two password reset steps: one names only the account, and the other
 * brings the username, the confirmation code and the new password typed twice. Every field is
 * checked by data annotations whose error messages come from the Validation resource class.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class ResetPassword
	{
		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		public string Username { get; set; }
	}

	public class ResetPasswordConfirmation
	{
		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		public string Username { get; set; }

		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		public string ConfirmationCode { get; set; }

		/// <summary>
		/// Both password fields must be 6 to 16 characters long. Compare makes Password fail
		/// validation unless it equals PasswordConfirmation exactly, and that error is reported
		/// against Password.
		/// </summary>
		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[StringLength(16, MinimumLength = 6,
			ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
			ErrorMessageResourceType = typeof(Validation))]
		[Compare("PasswordConfirmation")]
		public string Password { get; set; }

		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[StringLength(16, MinimumLength = 6,
			ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
			ErrorMessageResourceType = typeof(Validation))]
		public string PasswordConfirmation { get; set; }
	}
}
