/*
 * A runnable step: Action runs it against a context, and the settable Then, Fail and Always links
 * chain steps together into a graph.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public interface IExecutableAction
    {
        Func<IActionContext, Task<ActionResult>> Action { get; }

        IExecutableAction Then { get; set; }

        IExecutableAction Fail { get; set; }

        IExecutableAction Always { get; set; }

        ActionExpense Expense { get; }

        Type ActionType { get; }

        IAction UnderlyingAction { get; }
    }
}
