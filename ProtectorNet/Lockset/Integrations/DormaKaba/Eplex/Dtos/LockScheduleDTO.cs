/*
 * The vendor cloud's wire form (E-Plex REST, JSON): One of a lock's schedules: its number, its minutes of the day, its passage mode and its days.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockScheduleDTO
{
    public int Number { get; set; }
    public int StartTotalMinutes { get; set; }
    public int EndTotalMinutes { get; set; }
    public PassageModes PassageMode { get; set; }
    public bool Monday { get; set; }
    public bool Tuesday { get; set; }
    public bool Wednesday { get; set; }
    public bool Thursday { get; set; }
    public bool Friday { get; set; }
    public bool Saturday { get; set; }
    public bool Sunday { get; set; }
}
