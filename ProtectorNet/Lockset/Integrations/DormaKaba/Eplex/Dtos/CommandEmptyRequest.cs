/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A command's empty body.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class CommandEmptyRequest
{
}
