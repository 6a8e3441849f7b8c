/*
 * Result of disconnecting panels, listing the MAC addresses of the affected panels next to the
 * response status.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class DisconnectPanelsResponse
    {
        public DisconnectPanelsResponse(IEnumerable<String> macAddresses)
        {
            MacAddresses = macAddresses;
        }

        /// <summary>
        /// This constructor leaves MacAddresses null rather than empty.
        /// </summary>
        public DisconnectPanelsResponse()
        {
        }

        public ResponseStatus ResponseStatus { get; set; }

        [Description("List of mac addresses of affected panels")]
        public IEnumerable<string> MacAddresses { get; set; }
    }
}
