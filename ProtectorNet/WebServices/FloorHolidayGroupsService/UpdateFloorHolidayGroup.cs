/*
 * Extends GenericUpdateRequest with a nullable default group id that may be omitted.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService;

public class UpdateFloorHolidayGroup : GenericUpdateRequest
{
    public int? DefaultGroupId { get; set; }
}
