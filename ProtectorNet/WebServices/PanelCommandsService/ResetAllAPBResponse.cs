/*
 * Reset-all-APB result holding a status and the affected panel's MAC address. It declares both
 * properties itself instead of deriving from PanelByMacAddressResponse.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResetAllAPBResponse
    {
        public ResetAllAPBResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public ResetAllAPBResponse()
        {
        }

        public ResponseStatus ResponseStatus { get; set; }

        [Description("MacAddress of affected panel")]
        public string MacAddress { get; set; }
    }
}
