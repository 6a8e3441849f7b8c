/*
 * Result of updating panels, holding the MAC addresses of the affected panels and an entry for
 * each panel that failed, with its validation results.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class UpdatePanelsResponse
    {
        /// <summary>
        /// ToList copies the input, so later changes to the caller's sequence do not show here; a
        /// null argument makes ToList throw ArgumentNullException.
        /// </summary>
        public UpdatePanelsResponse(IEnumerable<string> macAddresses)
        {
            MacAddresses = macAddresses.ToList();
            FailedPanels = new List<FailedPanelResponse>();
        }

        public UpdatePanelsResponse()
        {
            FailedPanels = new List<FailedPanelResponse>();
        }

        public ResponseStatus ResponseStatus { get; set; }

        [Description("List of mac addresses of affected panels")]
        public List<string> MacAddresses { get; } = new List<string>();

        public List<FailedPanelResponse> FailedPanels { get; } = new List<FailedPanelResponse>();
        
        /// <summary>
        /// One failed panel, named by id, name and MAC address, with the validation results that
        /// explain the failure.
        /// </summary>
        public class FailedPanelResponse
        {
            public int PanelId { get; set; }

            public string PanelName { get; set; }

            public string MacAddress { get; set; }

            public IEnumerable<ValidationResult> ValidationResults { get; set; }
        }
    }
}
