/*
 * The vendor cloud's wire form (E-Plex REST, JSON): One of a lock's holidays, from its start to its end.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockHolidayDTO
{
    public DateTimeOffset StartDate { get; set; }
    public DateTimeOffset EndDate { get; set; }
}
