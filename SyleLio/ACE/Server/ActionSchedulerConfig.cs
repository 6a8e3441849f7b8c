/*
 * Holds the scheduler's sizing settings; MaxActionQueueDepth bounds the action channel.
 */
namespace ProtectorNet.ACE.Server
{
    public class ActionSchedulerConfig
    {
        public int MaxActionQueueDepth { get; set; } = 10000;
        public int MaxActionDepth { get; set; } = 256;
    }
}
