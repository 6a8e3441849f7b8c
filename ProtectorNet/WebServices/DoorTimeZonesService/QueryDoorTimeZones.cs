/*
 * Paged query request for door time zones that adds an optional partition filter to the inherited
 * paging fields.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    public class QueryDoorTimeZones : GenericPagedRequest<DoorTimeZone>
    {
        public int? PartitionId { get; set; }
    }
}
