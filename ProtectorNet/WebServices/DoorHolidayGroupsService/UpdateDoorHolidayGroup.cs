/*
 * Extends the shared update request with an optional, nullable default group id.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DoorHolidayGroupsService
{
    public class UpdateDoorHolidayGroup : GenericUpdateRequest
    {
        public int? DefaultGroupId { get; set; }
    }
}
