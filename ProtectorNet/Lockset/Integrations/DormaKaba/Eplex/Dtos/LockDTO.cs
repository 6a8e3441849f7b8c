/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A lock as the vendor lists it under its gateway.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockDTO
{
    public Guid Id { get; set; }
    public Guid Gateway_ID { get; set; }
    public int Number { get; set; }
    public bool Accepted { get; set; }
}
