/*
 * Request model for enrolling an invited administrator, validated entirely by data annotations
 * with messages from the Validation resource class. Names must be 2 to 64 characters long and
 * avoid a fixed set of punctuation. Passwords must be 6 to 255 characters long, contain no angle
 * brackets and match their confirmation.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using CommonValidators;

namespace ProtectorNet.WebServices.AuthenticationService
{
	public class EnrollAdministratorRequest
	{
		/// <summary>
		/// LastName carries the same forbidden-character list, so change both together to keep the
		/// two name rules identical.
		/// </summary>
		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[StringLength(64, MinimumLength = 2,
			ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
			ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
		public string FirstName { get; set; }

		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[StringLength(64, MinimumLength = 2,
			ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
			ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
		public string LastName { get; set; }

		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		public string Language { get; set; }

		/// <summary>
		/// Compare fails Password unless it equals PasswordConfirmation exactly. The confirmation
		/// repeats the length and character rules, so each field reports its own length and
		/// character errors.
		/// </summary>
		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[StringLength(255, MinimumLength = 6,
			ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
			ErrorMessageResourceType = typeof(Validation))]
		[Compare("PasswordConfirmation")]
		[MayNotContainValidator(new char[] { '<', '>' })]
		public string Password { get; set; }

		[Required(
			ErrorMessageResourceName = nameof(Validation.AttributeRequired),
			ErrorMessageResourceType = typeof(Validation))]
		[StringLength(255, MinimumLength = 6,
			ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
			ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new char[] { '<', '>' })]
		public string PasswordConfirmation { get; set; }
	}
}
