/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The body of a lock's settings update.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockSettingsCommandDTO
{
    public int CommandID { get; set; }
    public string DoorName { get; set; }
    public int FunctionType { get; set; }
    public int UnlockTime { get; set; }
    public int TamperCount { get; set; }
    public int ShuntTimer { get; set; }
    public int ManualPassageDuration { get; set; }
    public int DoorHeldOpenTime { get; set; }
}
