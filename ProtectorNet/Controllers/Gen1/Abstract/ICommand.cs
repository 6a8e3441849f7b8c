
/*
 * Describes a command for a panel. It carries a one-byte identifier, the target panel, and flags
 * for being an acknowledgement or needing a reply. It raises events as it succeeds, fails or
 * completes, and callers report the outcome through the two Mark methods.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface ICommand
{
    byte CommandIdentifier { get; }
    uint PanelId { get; set; }

    bool IsAcknowledgement { get; }
    bool RequiresReponse { get; }

    string CommandId { get; }

    event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;
    event EventHandler<CommandCompleteEventArgs> CommandComplete;
    event EventHandler<CommandFailedEventArgs2> CommandFailed;

    void MarkCommandAsFailed(string reason);
    void MarkCommandAsSuccess();
}
