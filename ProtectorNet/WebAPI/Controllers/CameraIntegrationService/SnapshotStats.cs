/*
 * One camera's snapshot tally: its id and name, snapshot count and combined size.
 */
namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class SnapshotStats
    {
        public int CameraId { get; set; }
        public string CameraName { get; set; }
        public int Total { get; set; }
        public long Size { get; set; }
    }
}
