using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.ElevatorsService
{
    /// <summary>
    /// Input model for adding a floor to an elevator, with its time zone and holiday time-zone group.
    /// </summary>
    public class AddFloor
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }

        public int FloorNumber { get; set; }
        public int FloorTimeZoneId { get; set; }
        public int HolidayTimeZoneGroupId { get; set; }
    }
}
