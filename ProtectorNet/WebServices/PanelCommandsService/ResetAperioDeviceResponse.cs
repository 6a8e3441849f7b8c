/*
 * Result of the Aperio device reset, carrying only the response status.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResetAperioDeviceResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
