using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.DisconnectPanel"/> api method.
	/// </summary>
	public class DisconnectPanelResponse : PanelByMacAddressResponse
	{
		/// <summary>
		/// Sets the inherited MacAddress. The parameterless overload below leaves it null.
		/// </summary>
		public DisconnectPanelResponse(string macAddress)
		{
			MacAddress = macAddress;
		}

		/// <summary>
		/// Leaves MacAddress and ResponseStatus null, for callers that fill the properties later.
		/// </summary>
		public DisconnectPanelResponse()
		{
		}
	}
}
