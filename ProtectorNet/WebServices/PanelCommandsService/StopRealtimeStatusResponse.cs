/*
 * Reply to a stop request, carrying only the shared response status.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class StopRealtimeStatusResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
