/*
 * Shared base for single-panel results: a response status and the MAC address of the affected
 * panel.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class PanelByMacAddressResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string MacAddress { get; set; }
    }
}
