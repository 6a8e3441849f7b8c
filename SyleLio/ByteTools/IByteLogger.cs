/*
 * Contract for byte loggers: Start sizes a log, LogEntry records labelled bytes by stream
 * position, and Finish closes the log.
 */
using System;
using System.Net.NetworkInformation;

namespace ProtectorNet.ByteTools
{
    public interface IByteLogger : IDisposable
    {
        void Start(string title, int maxSize);
        void LogEntry(string label, string grouping, int startPos, params byte[] values);
        void Finish();
    }
}
