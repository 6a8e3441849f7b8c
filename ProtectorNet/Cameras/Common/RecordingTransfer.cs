/*
 * Tracks one recording transfer for a camera profile over a time span. OnStream is a
 * TaskCompletionSource that a caller can await until a Stream is supplied.
 */
namespace ProtectorNet.Cameras.Common
{
    public class RecordingTransfer
    {
        public Guid Id { get; set; }
        public int CameraId { get; set; }
        public int ProfileId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public TaskCompletionSource<Stream> OnStream { get; set; }
        public Stream Stream { get; set; }
    }
}
