/*
 * Payload of Changed: state id, new value as a string, occurrence time and rated health.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract
{
    public class StatusChangedEventArgs : EventArgs
    {
        public string StateId { get; set; }
        public string StateValue { get; set; }
        public DateTime OccurredOn { get; set; }
        public HealthStatus Health { get; set; }
    }
}
