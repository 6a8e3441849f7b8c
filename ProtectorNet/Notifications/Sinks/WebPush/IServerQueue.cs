/*
 * Contract for a per-host push relay that is started and stopped, and whose Enqueue reports
 * whether a message was accepted.
 */
using ProtectorNet.WebPush;

namespace ProtectorNet.Notifications.Sinks.WebPush
{
    public interface IServerQueue
    {
        public void Start();

        public void Stop();

        public bool Enqueue(WebPushMessageWrapper message);
    }
}
