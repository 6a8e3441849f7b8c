/*
 * Event severity levels. Info is zero and therefore the default.
 */
namespace SyleLio.Lockset.Abstract.Events;

public enum CanonicalSeverity
{
    Info,
    Warning,
    Error,
}
