/*
 * Holds one named state of an entity: a string value, its health and two optional timestamps.
 */
using System;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract
{
    public class State
    {
        public string Id { get; set; }

        /// <summary>
        /// Volatile gives cross-thread visibility to Value only, not to the other properties.
        /// </summary>
        private volatile string _value;

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public HealthStatus Health { get; set; }

        public DateTime? Timestamp { get; set; }

        public DateTime? LastUpdated { get; set; }
    }
}
