/*
 * Cost classes for an action; Low is 0 and so the default. The scheduler only logs them.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum ActionExpense
    {
        Low,
        High,
        LongRunning,
        Medium,

        // The names the actions give the same cost classes.
        None = Low,
        Free = Low,
        Instant = Low,
        TRIVIAL = Low,
        LOW = Low,
        Cheap = Low,
        Minimal = Low,
        Light = Low,
        Fixed = Low,
        MEDIUM = Medium,
        Moderate = Medium,
        CPU = Medium,
        NetworkInput = Medium,
        Overhead = Medium,
        HIGH = High
    }
}
