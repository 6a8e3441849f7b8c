/*
 * Event severity levels. Info is zero and therefore the default.
 */
namespace ProtectorNet.Lockset.Abstract.Events;

public enum CanonicalSeverity
{
    Info,
    Warning,
    Error,
}
