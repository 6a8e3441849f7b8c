/*
 * Snapshot reply: a status, an optional error, optional snapshot text and optional detected-object
 * metadata.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class SnapshotResponse
    {
        public CommandResult Result { get; set; }
        public string? Error { get; set; }
        public string? Snapshot { get; set; }
        public AnalyticsMetadata? Metadata { get; set; }
    }
}
