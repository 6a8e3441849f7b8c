/*
 * Declares an internal PartitionStatusEntity with no members; it is not a BaseStatusEntity.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract.Entities
{
    class PartitionStatusEntity
    {
        public PartitionStatusEntity()
        {
            
        }
    }
}
