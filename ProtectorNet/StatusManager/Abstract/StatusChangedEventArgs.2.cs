/*
 * Carries one state change to handlers: the state id, its value as text, when it occurred and the
 * resulting health.
 */
using System;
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
