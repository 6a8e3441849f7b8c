/*
 * The kind of change applied to a configuration: add, update or delete.
 */
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum ConfigOperation
    {
        Add, 
        Update,
        Delete
    }
}
