/*
 * Carries the text reason to handlers of a failed-command event. It is set once in the constructor
 * and is read-only after that.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Arguments for a command failed event (because the panel returned a negative acknowledgment or timeout).
/// </summary>
public class CommandFailedEventArgs2 : EventArgs
{
    /// <summary>
    /// Gets the reason the command failed to be sent or processed (if available).
    /// </summary>
    public string FailReason { get; }

    /// <inheritdoc cref="CommandFailedEventArgs2"/>
    /// <param name="reason">A string indicating why the command failed.</param>
    public CommandFailedEventArgs2(string reason)
    {
        // The reason is kept exactly as passed, null included, and has no setter to change it
        // later.
        FailReason = reason;
    }
}
