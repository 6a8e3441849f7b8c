using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.ResetAllAPB"/> api method.
	/// </summary>
	public class ResetAllAPBResponse
	{
		/// <summary>
		/// This type does not derive from PanelByMacAddressResponse, so it declares its own
		/// MacAddress and ResponseStatus with the same shape.
		/// </summary>
		public ResetAllAPBResponse(string macAddress)
		{
			MacAddress = macAddress;
		}

		/// <summary>
		/// Leaves MacAddress null, so the property is settable for callers that fill it later.
		/// </summary>
		public ResetAllAPBResponse()
		{
		}

		/// <summary>
		/// gets or sets the response status of this method.
		/// </summary>
		public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// gets the mac address of this response.
		/// </summary>
		[Description("MacAddress of affected panel")]
		public string MacAddress { get; set; }
	}
}
