/*
 * Stored form of an action plan, keeping its raw Contents alongside its identity and its customer
 * and partition ownership.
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

        int CustomerId { get; }

        int PartitionId { get; }
    }
}
