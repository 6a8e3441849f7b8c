/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The body of a gateway's join-on command: how many minutes it takes new locks.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class JoinOnRequest
{
    public int CommandID { get; set; }
    public int Duration { get; set; }
}
