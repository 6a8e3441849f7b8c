using ProtectorNet.Controllers.Gen1.Status.Enums;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

public class DoorStatusRecord : BaseStatusRecord
{
    /// <summary>
    /// Hides the base string Type with an enum. Code holding the record as BaseStatusRecord reads
    /// the base string instead.
    /// </summary>
    public DoorEntityType Type { get; set; }
    public string PanelMacAddress { get; set; }
    /// <summary>
    /// Nullable, so a door without a panel index can leave it unset rather than reporting zero.
    /// </summary>
    public int? IndexOnPanel { get; set; }

    /// <summary>
    /// Total count of video cameras associated with the door entity.
    /// </summary>
    public int Cameras { get; set; }
}
