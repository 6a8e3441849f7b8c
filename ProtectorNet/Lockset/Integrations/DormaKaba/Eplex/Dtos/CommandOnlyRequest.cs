/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A command's body that carries only the caller's command id.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class CommandOnlyRequest
{
    public int CommandID { get; set; }

    public CommandOnlyRequest() { }

    public CommandOnlyRequest(int commandId) => CommandID = commandId;
}
