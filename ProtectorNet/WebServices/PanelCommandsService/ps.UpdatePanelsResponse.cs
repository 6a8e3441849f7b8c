using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.UpdatePanels"/> api method.
	/// </summary>
	public class UpdatePanelsResponse
	{
		/// <summary>
		/// One entry per panel whose update failed. It pairs the panel identity with the validation
		/// results that explain the failure.
		/// </summary>
		public class FailedPanelResponse
		{

			public int PanelId { get; set; }

			public string PanelName { get; set; }

			public string MacAddress { get; set; }

			/// <summary>
			/// Can be null if the producer sets none. An empty sequence and null are both possible.
			/// </summary>
			public IEnumerable<ValidationResult> ValidationResults { get; set; }
		}

		/// <summary>
		/// MacAddresses is get-only, so it can be replaced only here. FailedPanels gets a new empty
		/// list, which overrides the initializer's instance.
		/// </summary>
		public UpdatePanelsResponse(IEnumerable<string> macAddresses)
		{
			MacAddresses = macAddresses;
			FailedPanels = new List<FailedPanelResponse>();
		}

		/// <summary>
		/// MacAddresses keeps its empty initializer list, so it is never null from this path.
		/// </summary>
		public UpdatePanelsResponse()
		{
            // Redundant with the property initializer, but it guarantees a non-null list that
            // callers can add to.
            FailedPanels = new List<FailedPanelResponse>();
		}

		/// <summary>
		/// gets or sets the response status for this method.
		/// </summary>
		public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// gets a list of mac addresses.
		/// </summary>
		[Description("List of mac addresses of affected panels")]
		public IEnumerable<string> MacAddresses { get; } = new List<string>();

		/// <summary>
		/// gets the list of failed panels.
		/// </summary>
		public List<FailedPanelResponse> FailedPanels { get; } = new List<FailedPanelResponse>();
	}
}
