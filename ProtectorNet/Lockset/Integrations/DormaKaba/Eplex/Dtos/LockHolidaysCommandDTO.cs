/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The body of a lock's holiday update.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockHolidaysCommandDTO
{
    public int CommandID { get; set; }
    public List<LockHolidayDTO> LockHolidays { get; set; } = new();
}
