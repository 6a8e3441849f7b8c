/*
 * Result of the firmware update mode command, holding one panel's MAC address and status through
 * PanelByMacAddressResponse.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class FirmwareUpdateModeResponse : PanelByMacAddressResponse
    {
        public FirmwareUpdateModeResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public FirmwareUpdateModeResponse()
        {
        }
    }
}
