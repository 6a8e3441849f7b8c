/*
 * Holds two freely settable strings, Value and Class, with no defaults or checks.
 */
namespace ProtectorNet.WebServices.UsersService
{
	public class Note
	{
		public string Value
		{
			get;
			set;
		}

		public string Class
		{
			get;
			set;
		}
	}
}
