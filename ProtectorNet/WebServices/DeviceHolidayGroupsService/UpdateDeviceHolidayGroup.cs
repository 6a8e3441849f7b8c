/*
 * Update request: property patches, plus the user group that receives members removed from this
 * group.
 */
using ProtectorNet.ModelBinder;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    public class UpdateDeviceHolidayGroup 
    {
        public int? DefaultGroupId { get; set; }
  
        public List<PatchPropertyUpdate>? Properties { get; set; }
    }
}
