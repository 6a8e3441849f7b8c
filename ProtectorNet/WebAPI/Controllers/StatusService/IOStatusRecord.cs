namespace ProtectorNet.WebAPI.Controllers.StatusService;

/// <summary>
/// One record type serves both inputs and outputs. Function tells the two apart.
/// </summary>
public class IOStatusRecord : BaseStatusRecord
{
    /// <summary>
    /// In case of an input it will be like REX, DCM or an alarm zone/wiring.
    /// Element for alarm zone is Zone
    /// In case of an output it will be like DPS, lock, alarm, etc.
    /// - Alarm input groups use Alarm
    /// - Alarm output groups use Siren
    /// - Elevator floor groups use Unlock
    /// - Door/elevator groups use Output
    /// OutputActions
    /// </summary>
    public string Function { get; set; }

    /// <summary>
    /// The associated door index.
    /// </summary>
    public int? DoorIndex { get; set; }

    /// <summary>
    /// The associated door entity display name.
    /// </summary>
    public string AssociatedDoor { get; set; }

    /// <summary>
    /// IO index on its panel.
    /// </summary>
    public int? IndexOnPanel { get; set; }
}
