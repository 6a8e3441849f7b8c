/*
 * Describes a disposable batch of commands for one panel, held in a SortedList ordered by int key.
 * MarkExecutionStarted and MarkExecutionCompleted drive its two execution flags. It raises
 * ICommand's three outcome events plus Completed.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface ICommandGroup<CT> : IDisposable where CT : ICommand
{
    string GroupIdentifier { get; }
    uint PanelId { get; }
    SortedList<int, CT> Commands { get; }
    bool RequireSuccessToContinue { get; }
    bool ExecutionStarted { get; }
    bool ExecutionCompleted { get; }

    event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;
    event EventHandler<CommandCompleteEventArgs> CommandComplete;
    event EventHandler<CommandFailedEventArgs2> CommandFailed;
    event EventHandler<CommmandGroupCompletedEventArgs> Completed;

    void AddCommand(CT command);
    void MarkExecutionStarted();
    void MarkExecutionCompleted();
}
