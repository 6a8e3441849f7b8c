/*
 * A runnable action node whose Action takes a context; the settable Then, Fail and Always links
 * connect it to further nodes.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract {
    public interface IExecutableAction {
        Func<IActionContext, Task<ActionResult>> Action { get; }

        IExecutableAction Then { get; set; }

        IExecutableAction Fail { get; set; }

        IExecutableAction Always { get; set; }

        ActionExpense Expense { get; }

        Type ActionType { get; }

        IAction UnderlyingAction { get; }
    }
}
