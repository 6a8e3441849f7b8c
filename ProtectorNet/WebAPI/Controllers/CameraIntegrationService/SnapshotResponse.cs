/*
 * Describes one snapshot for a response: its PermissionActor type, the source camera's id and
 * name, the snapshot held as a string, and its metadata entries.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db.VMS;
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class SnapshotResponse
    {
        public PermissionActor Type { get; set; }
        public int CameraId { get; set; }
        public string CameraName { get; set; }
        public string Snapshot { get; set; }
        public List<CameraSnapshotMetadata> Metadata { get; set; }
    }
}
