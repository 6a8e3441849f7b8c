using SyleLio.WebAPI.Common.DTOs;

namespace SyleLio.WebServices.CustomerService
{
	/// <summary>
	/// Adds nothing to GenericUpdateResponse; it exists as a distinct response type.
	/// </summary>
	public class UpdateCustomerSettingsResponse : GenericUpdateResponse
	{
	}
}
