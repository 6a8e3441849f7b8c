using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.UpdatePanel"/> api method.
	/// </summary>
	public class UpdatePanelResponse : PanelByMacAddressResponse
	{
		/// <summary>
		/// Sets the inherited MacAddress. ValidationResults stays null until assigned.
		/// </summary>
		public UpdatePanelResponse(string macAddress)
		{
			MacAddress = macAddress;
		}

		/// <summary>
		/// Leaves every property null, including ValidationResults.
		/// </summary>
		public UpdatePanelResponse()
		{
		}

		/// <summary>
		/// Holds the validation outcome for the single panel. It is null unless set.
		/// </summary>
		public IEnumerable<ValidationResult> ValidationResults { get; set; }
	}
}
