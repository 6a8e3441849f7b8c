/*
 * How a provider's gateway and lock status is kept fresh: polled, or pushed with a heartbeat and
 * polled only when the pushes stop.
 */
namespace ProtectorNet.Lockset.Abstract.Status;

public enum StatusMode
{
    Poll,
    PushHeartbeatFallbackPoll
}
