/*
 * The vendor cloud's wire form (E-Plex REST, JSON): One credential a lock holds: its id, card data in hex, type (5 the master), validity, lockdown access and schedules.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockCredentialDTO
{
    public long Id { get; set; }
    public string Hex { get; set; }
    public int Type { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public bool LockdownAccess { get; set; }
    public List<int> AccessSchedules { get; set; } = new();
}
