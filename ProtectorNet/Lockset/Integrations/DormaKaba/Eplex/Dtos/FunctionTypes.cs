/*
 * The vendor cloud's wire form (E-Plex REST, JSON): a lock's function.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public enum FunctionTypes
{
    EntryLock = 0
}
