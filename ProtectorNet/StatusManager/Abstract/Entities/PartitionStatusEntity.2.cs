/*
 * Declares an empty internal partition status entity class.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract.Entities
{
    class PartitionStatusEntity
    {
    }
}
