/*
 * Extends base status with panel MAC, optional panel index, floor number.
 */
namespace ProtectorNet.WebAPI.Controllers.StatusService;

public class FloorStatusRecord : BaseStatusRecord
{
    public string PanelMacAddress { get; set; }
    public int? IndexOnPanel { get; set; }
    public int FloorNumber { get; set; }
}
