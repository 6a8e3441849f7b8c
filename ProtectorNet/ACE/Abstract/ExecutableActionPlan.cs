/*
 * Immutable identity of an executable plan, covering its id, customer, partition, name and
 * starting action, together with its initial variables. The constructor replaces null variables
 * with an empty dictionary, so InitialVariables starts non-null. TenantId is not set by the
 * constructor and must be assigned separately.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.ACE.Abstract
{
    public class ExecutableActionPlan : IExecutableActionPlan
    {
        public ExecutableActionPlan(int id, int customerId, int partitionId, string name, Dictionary<string, object> initialVariables, IExecutableAction startingAction)
        {
            Name = name;
            StartingAction = startingAction;
            CustomerId = customerId;
            PartitionId = partitionId;
            Id = id;

            InitialVariables = initialVariables ?? new Dictionary<string, object>();
        }

        public int Id { get; }
        public int CustomerId { get; }
        public int PartitionId { get; }
        public Guid TenantId { get; set; }
        public IExecutableAction StartingAction { get; }
        public string Name { get; }
        public Dictionary<string, object> InitialVariables { get; set; }
    }
}
