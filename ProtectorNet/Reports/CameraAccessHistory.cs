/*
 * Extends each event row with the camera's Regions and snapshot metadata entries, both null unless
 * set.
 */
using System.Collections.Generic;
using ProtectorNet.Db.VMS;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Camera Access history index
    /// </summary>
    public class CameraAccessHistory : AccessHistory
    {
        public List<int> Regions { get; set; }
        public List<CameraSnapshotMetadata> SnapshotMetadata { get; set; }
    }
}
