/*
 * A logger that ignores every call; ByteWriter uses it, so writing does no logging work.
 */
namespace ProtectorNet.ByteTools
{
    public class NullByteLogger : IByteLogger
    {
        public void Start(string title, int maxSize)
        {
            //do nothing
        }

        public void Finish()
        {
            //do nothing
        }

        public void LogEntry(string label, string grouping, int startPos, params byte[] values)
        {
            //do nothing
        }

        public void Dispose()
        {
            //do nothing
        }
    }
}
