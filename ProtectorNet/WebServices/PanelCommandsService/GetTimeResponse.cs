/*
 * Get-time result holding a status and the panel's MAC address. It declares both properties itself
 * rather than inheriting them from PanelByMacAddressResponse.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class GetTimeResponse
    {
        public GetTimeResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public GetTimeResponse()
        {
        }

        public ResponseStatus ResponseStatus { get; set; }

        [Description("MacAddress of affected panel")]
        public string MacAddress { get; set; }
    }
}
