using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.UserHolidayGroupsService {
    /// <summary>
    /// Request for updating User Holiday Groups
    /// </summary>
    public class UpdateUserHolidayGroup : GenericUpdateRequest {
        /// <summary>
        /// New Default User Holiday Group
        /// </summary>
        public int? DefaultGroupId { get; set; }
    }
}
