/*
 * Describes a configured integrator connection: its type, addresses, credentials, preferred video
 * matrix, time zone and partition, plus the cameras associated with it.
 */
using System.Collections.Generic;

namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraIntegrator
    {
        int Id { get; set; }
        string Name { get; set; }
        CameraIntegratorType IntegratorType { get;  set; }
        string Address { get; set; }
        string AddressAdditional { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        VideoMatrix PreferedVideoMatrix { get; set; }
        string TimeZone { get; set; }
        /// <summary>
        /// Only a getter is declared, so callers can read the associated cameras but cannot replace
        /// the collection through this interface.
        /// </summary>
        IEnumerable<ICamera> AssociatedCameras { get;  }
        int PartitionId { get; }

    }
}
