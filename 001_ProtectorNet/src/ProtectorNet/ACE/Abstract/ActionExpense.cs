/*
 * Cost classes for an action; Low is 0 and so the default.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum ActionExpense
    {
        Low,
        High,
        LongRunning
    }
}
