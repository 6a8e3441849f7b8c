using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Expressions;
using ProtectorNet.WebAPI.Common.Requests;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;
using ProtectorNet.WebAPI.Common.Response;
using ProtectorNet.WebAPI.Common.Validation;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.DisconnectPanels"/> api method.
	/// </summary>
	public class DisconnectPanelsResponse
	{
		/// <summary>
		/// Keeps the given sequence as is. A lazy enumerable would be evaluated when the response
		/// is serialized, not here.
		/// </summary>
		public DisconnectPanelsResponse(IEnumerable<string> macAddresses)
		{
			MacAddresses = macAddresses;
		}

		/// <summary>
		/// Leaves MacAddresses null. Callers and serializers must tolerate a null list when no
		/// panels were disconnected.
		/// </summary>
		public DisconnectPanelsResponse()
		{
		}

		/// <summary>
		/// gets or sets the response status for this method.
		/// </summary>
		public ResponseStatus ResponseStatus { get; set; }
		/// <summary>
		/// gets or sets a list of mac addresses.
		/// </summary>
		[Description("List of mac addresses of affected panels")]
		public IEnumerable<string> MacAddresses { get; set; }
	}
}
