/*
 * Three named forwarding strategies; Sequential is the default value, 0.
 */
namespace ProtectorNet.Intercoms.Abstract;

public enum ForwardStrategy
{
    Sequential,
    Parallel,
    Random
}
