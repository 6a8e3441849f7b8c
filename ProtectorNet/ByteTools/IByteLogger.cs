/*
 * Logging contract: Start opens a session sized to maxSize positions, LogEntry records bytes and
 * Finish completes the output.
 */
using System;

namespace ProtectorNet.ByteTools
{
    public interface IByteLogger : IDisposable
    {
        void Start(string title, int maxSize);
        void LogEntry(string label, string grouping, int startPos, params byte[] values);
        void Finish();
    }
}
