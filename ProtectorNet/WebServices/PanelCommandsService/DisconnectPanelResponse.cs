/*
 * Result of disconnecting a single panel, holding its MAC address and status through
 * PanelByMacAddressResponse.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class DisconnectPanelResponse : PanelByMacAddressResponse
    {
        public DisconnectPanelResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public DisconnectPanelResponse()
        {
        }
    }
}
