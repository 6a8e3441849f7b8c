/*
 * Carries one access point as shown in a list: serial number, access point id and type, online and
 * confirmed flags, sync status text, last-seen time, attribute values, and the partition, site and
 * router id it sits under. It also has a door-assignment flag and an optional Id. A second small
 * class pairs one attribute name with its string value.
 */
using System;
using ProtectorNet.Locksets.SolriRex.Services.DsrManagement;



namespace ProtectorNet.WebAPI.Controllers.DSRAccessPointService.DTO
{
    public class DSRAccessPointListResponse
    {
        public string SerialNumber { get; set; }
        public string AccessPointId { get; set; }
        public string AccessPointType { get; set; }
        public bool Online { get; set; }
        public bool Confirmed { get; set; }
        public string SyncStatus { get; set; }
        public DateTime LastSeen { get; set; }
        public AccessPointAttributeValue[] AccessPointAttributes { get; set; }
        public int PartitionId { get; set; }
        public int SiteId { get; set; }
        public int DSRId { get; set; }
        public string Name { get; set; }

        public bool IsAccessPointAssignedToDoor { get; set; }
        /// <summary>
        /// Nullable, so a listed access point can carry no Id; it stays null unless assigned.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// With the parameterless constructor, serializers and object initializers can build an
        /// empty instance: strings and the array start null, flags false and numbers zero.
        /// </summary>
        public DSRAccessPointListResponse()
        {

        }
    }

    public class AccessPointAttributes
    {
        public AccessPointAttribute Name { get; set; }
        public string Value { get; set; }
    }
}
