/*
 * Links an entity to a parent panel whose type must itself belong to a partition.
 */
namespace ProtectorNet
{
    public interface IBelongToPanel<T> where T : IBelongToAPartition
    {
        int ParentPanelId { get; }
        T ParentPanel { get; }
    }
}
