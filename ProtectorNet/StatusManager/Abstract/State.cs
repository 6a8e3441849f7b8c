/*
 * Holds one state's latest value as a string, its rated health, when it occurred and was stored,
 * and the feature and entity types that gate it.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.StatusManager.Abstract
{
    public class State
    {
        private volatile string _value;

        public string Id { get; set; }
        public string Value { get => _value; 
            set => _value = value;
        }
        public HealthStatus Health { get; set; }

        public DateTime? Timestamp { get; set; }
        public DateTime? LastUpdated { get; set; }
        public int? Feature { get; set; }
        public List<string> SupportedTypes { get; set; }
    }
}
