using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

/// <summary>
/// Floors nest under their elevator, so one elevator record carries all of its floor statuses.
/// </summary>
public class ElevatorStatusRecord : BaseStatusRecord
{
    public string PanelMacAddress { get; set; }
    public int? IndexOnPanel { get; set; }

    /// <summary>
    /// Total count of video cameras associated with the elevator entity.
    /// </summary>
    public int Cameras { get; set; }
        
    /// <summary>
    /// Floors has no initializer and stays null unless it is assigned.
    /// </summary>
    public List<FloorStatusRecord> Floors { get; set; }
}
