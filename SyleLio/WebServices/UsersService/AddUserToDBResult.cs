/*
 * Holds a User together with a ValidationResult; the constructor sets both once, and neither can
 * be changed afterwards.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.UsersService
{
	public class AddUserToDBResult
	{
		public ValidationResult ValidationResult { get; }
		public User User { get; }

		public AddUserToDBResult(User user, ValidationResult validationResult)
		{
			User = user;
			ValidationResult = validationResult;
		}
	}
}
