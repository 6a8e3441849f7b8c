/*
 * Cost categories that an action reports through its Expense property.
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
