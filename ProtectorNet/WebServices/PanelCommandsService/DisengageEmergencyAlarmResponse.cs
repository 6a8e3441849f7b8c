/*
 * Result of disengaging an emergency alarm, holding one panel's MAC address and status through
 * PanelByMacAddressResponse.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class DisengageEmergencyAlarmResponse : PanelByMacAddressResponse
    {
        public DisengageEmergencyAlarmResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public DisengageEmergencyAlarmResponse()
        {
        }
    }
}
