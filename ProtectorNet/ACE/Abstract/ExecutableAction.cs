/*
 * Pairs an action with the function that runs it, capturing the action's runtime type and expense
 * when constructed. Then, Fail and Always are settable links to further executable actions, so
 * instances can be chained into a graph.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public class ExecutableAction : IExecutableAction
    {
        public ExecutableAction(IAction action, Func<IActionContext, Task<ActionResult>> actionFunc)
        {
            Action = actionFunc;
            ActionType = action.GetType();
            UnderlyingAction = action;
            Expense = action.Expense;
        }

        public Func<IActionContext, Task<ActionResult>> Action { get; }
        public IExecutableAction Then { get; set; }
        public IExecutableAction Fail { get; set; }
        public IExecutableAction Always { get; set; }
        public Type ActionType { get; internal set; }
        public ActionExpense Expense { get; }
        public IAction UnderlyingAction { get; }
    }
}
