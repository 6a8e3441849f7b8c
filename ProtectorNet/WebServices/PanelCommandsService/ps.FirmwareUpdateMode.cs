using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.FirmwareUpdateMode"/> api method.
	/// </summary>
	public class FirmwareUpdateModeResponse : PanelByMacAddressResponse
	{
		/// <summary>
		/// Sets the inherited MacAddress. The parameterless overload below leaves it null.
		/// </summary>
		public FirmwareUpdateModeResponse(string macAddress)
		{
			MacAddress = macAddress;
		}

		/// <summary>
		/// Leaves MacAddress and ResponseStatus null, for callers that fill the properties later.
		/// </summary>
		public FirmwareUpdateModeResponse()
		{
		}
	}
}
