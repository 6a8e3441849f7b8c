/*
 * Carries what a client posts to create an access point: name, serial number, id, type and
 * description, the confirmed, online and sync state, and the router, partition and site ids.
 */
using System.Net.Sockets;

namespace ProtectorNet.WebAPI.Controllers.DSRAccessPointService.DTO
{
    public class PostAccessPoint
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string AccessPointId { get; set; }
        public bool Confirmed { get; set; }
        /// <summary>
        /// Not nullable, so a request that leaves it out binds as zero.
        /// </summary>
        public int DSRId { get; set; }
        public int PartitionId { get; set; }
        public bool Online { get; set; }
        public string SyncStatus { get; set; }
        public string AccessPointType { get; set; }
        public string AccessPointDescription { get; set; }
        public int SiteId { get; set; }


    }
}
