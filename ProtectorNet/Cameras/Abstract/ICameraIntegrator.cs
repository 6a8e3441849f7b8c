/*
 * Common integrator record: ID, name, integrator type, time zone, partition ID and the cameras
 * associated with it.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraIntegrator
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CameraIntegratorType IntegratorType { get; set; }
        public string TimeZone { get; set; }
        public IEnumerable<ICamera> AssociatedCameras { get; }
        public int PartitionId { get; }
    }
}
