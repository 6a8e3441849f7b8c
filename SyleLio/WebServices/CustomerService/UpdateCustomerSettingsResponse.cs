/*
 * Response for a customer settings update, adding nothing to GenericUpdateResponse's members.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.CustomerService
{
	public class UpdateCustomerSettingsResponse : GenericUpdateResponse
	{
	}
}
