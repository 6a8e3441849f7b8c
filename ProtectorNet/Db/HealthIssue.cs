/*
 * Plain entity that records one health issue: its type, its status, when it occurred, a free-form
 * value and an optional partition.
 */
using System;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Db
{
    public class HealthIssue
    {
        public int Id { get; set; }
        public Guid IssueId { get; set; }

        public HealthIssueType Type { get; set; }
        public HealthStatus Status { get; set; }

        public DateTime OccurredOn { get; set; }

        public string Value { get; set; }

        public int? PartitionId { get; set; }
        public virtual Partition Partition { get; set; }
    }
}
