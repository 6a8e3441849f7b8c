/*
 * Describes storage as a recording server reports it. StorageStats gives each store's status, free
 * and total space, media and bus type, and per-camera recording usage. DiskInformation describes a
 * physical drive and its partitions, each partition with its own size figures.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class StorageStats
    {
        public int Id { get; set; }
        public StorageStatus Status { get; set; }

        public long FreeSpace { get; set; }
        public long TotalSpace { get; set; }

        public MediaType MediaType { get; set; }

        public BusType BusType { get; set; }

        /// <summary>
        /// Recordings is nullable, so a store may report no per-camera breakdown.
        /// </summary>
        public List<RecordingStats>? Recordings { get; set; }
    }

    public class DiskInformation
    {
        public long TotalSize { get; set; }
        public long AllocatedSize { get; set; }
        public BusType BusType { get; set; }
        public string? SerialNumber { get; set; }
        /// <summary>
        /// HealthStatus is a raw ushort code, not an enum.
        /// </summary>
        public ushort HealthStatus { get; set; }
        public MediaType MediaType { get; set; }
        public string Model { get; set; }
        public List<PartitionInformation> Partitions { get; set; }
    }

    public class PartitionInformation
    {
        public string Path { get; set; }
        public long TotalSize { get; set; }
        public long FreeSpace { get; set; }
        public long AvailableBytes { get; set; }
    }

    public class RecordingStats
    {
        public int CameraId { get; set; }
        public string? CameraName { get; set; }
        public bool Active { get; set; }
        public long Size { get; set; }
        public long Duration { get; set; }
    }
}
