/*
 * A runnable plan rooted at StartingAction, with a settable InitialVariables dictionary and
 * customer and partition ownership.
 */
using System.Collections.Generic;

namespace ProtectorNet.ACE.Abstract {
    public interface IExecutableActionPlan {
        int Id { get; }

        string Name { get;  }

        int CustomerId { get; }

        int PartitionId { get; }

        IExecutableAction StartingAction { get; }

        Dictionary<string, object> InitialVariables { get; set; }
    }
}
