/*
 * Satisfies IByteLogger with empty bodies, so callers that need a logger get one that keeps
 * nothing and writes nothing.
 */
namespace ProtectorNet.ByteTools
{
    /// <summary>
    /// A logger that does nothing.
    /// </summary>
    public class NullByteLogger : IByteLogger
    {
        public void Start(string title, int maxSize)
        {
            
        }

        public void Finish()
        {
            
        }

        /// <summary>
        /// Start need not be called before this.
        /// </summary>
        public void LogEntry(string label, string grouping, int startPos, params byte[] values)
        {
            
        }

        public void Dispose()
        {
            
        }
    }
}
