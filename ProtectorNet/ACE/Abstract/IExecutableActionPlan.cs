/*
 * A runnable plan whose execution enters at StartingAction; InitialVariables is a settable
 * dictionary of starting values keyed by string.
 */
using System.Collections.Generic;

namespace ProtectorNet.ACE.Abstract
{
    public interface IExecutableActionPlan
    {
        int Id { get; }

        string Name { get; }

        int CustomerId { get; }
        int PartitionId { get; }

        IExecutableAction StartingAction { get; }

        Dictionary<string, object> InitialVariables {get;set;}
    }
}
