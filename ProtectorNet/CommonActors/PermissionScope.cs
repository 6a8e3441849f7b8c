/*
 * Three permission scope levels, with explicit values from Global 0 to Actor 2.
 */
namespace ProtectorNet.CommonActors
{
    public enum PermissionScope
    {
        Global = 0,
        Partition = 1,
        Actor = 2
    }
}
