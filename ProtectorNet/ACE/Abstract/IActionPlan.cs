/*
 * A stored action plan: id, name, description, raw Contents, a HighSecurity flag, and its customer
 * and partition.
 */
namespace ProtectorNet.ACE.Abstract
{
    public interface IActionPlan
    {
        int Id { get; }

        string Contents { get; }

        string Name { get; }

        string Description { get; }

        bool HighSecurity { get; }

        int CustomerId { get;  }
        int PartitionId { get;  }
    }
}
