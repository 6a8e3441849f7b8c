/*
 * Result of updating a single panel: the MAC address and status from PanelByMacAddressResponse,
 * plus validation results, which stay null unless a caller sets them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class UpdatePanelResponse : PanelByMacAddressResponse
    {
        public UpdatePanelResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public UpdatePanelResponse()
        {
        }

        public IEnumerable<ValidationResult> ValidationResults { get; set; }
    }
}
