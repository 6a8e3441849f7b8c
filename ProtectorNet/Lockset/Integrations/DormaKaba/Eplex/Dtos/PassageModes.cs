/*
 * The vendor cloud's wire form (E-Plex REST, JSON): how a lock schedule leaves the door.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public enum PassageModes
{
    None = 0,
    Auto = 1,
    FirstAuthorizedPassage = 2
}
