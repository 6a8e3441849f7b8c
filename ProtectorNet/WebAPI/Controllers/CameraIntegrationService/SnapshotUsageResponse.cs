/*
 * Reports snapshot storage use: bytes used against the byte limit, plus the snapshot count.
 */
namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class SnapshotUsageResponse
    {
        public long UsedBytes { get; set; }
        public long LimitBytes { get; set; }
        public int Count { get; set; }
    }
}
