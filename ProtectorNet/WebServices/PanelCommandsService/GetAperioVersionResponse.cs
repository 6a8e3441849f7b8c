/*
 * Result of the Aperio version command, carrying only the response status.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class GetAperioVersionResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
