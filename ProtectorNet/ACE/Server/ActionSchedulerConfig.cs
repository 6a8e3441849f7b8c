/*
 * Holds scheduler limits, with defaults of 10000 queued actions and 256 for MaxActionDepth.
 */
using Microsoft.Extensions.Configuration;

namespace ProtectorNet.ACE.Server
{
    public class ActionSchedulerConfig
    {
        public int MaxActionQueueDepth { get; set; } = 10000;
        public int MaxActionDepth { get; set; } = 256;
    }
}
