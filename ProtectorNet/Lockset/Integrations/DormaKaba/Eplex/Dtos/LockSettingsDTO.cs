/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A lock's whole configuration: its settings, schedules, holidays and credentials.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockSettingsDTO
{
    public int CommandID { get; set; }
    public string DoorName { get; set; }
    public FunctionTypes FunctionType { get; set; }
    public int UnlockTime { get; set; }
    public int TamperCount { get; set; }
    public int ShuntTimer { get; set; }
    public int ManualPassageDuration { get; set; }
    public int DoorHeldOpenTime { get; set; }
    public List<LockScheduleDTO> LockSchedules { get; set; } = new();
    public List<LockHolidayDTO> LockHolidays { get; set; } = new();
    public List<LockCredentialDTO> LockCredentials { get; set; } = new();
}
