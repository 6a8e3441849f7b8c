/*
 * Describes one span of a holiday time zone: a start, a stop and the door mode for it. The
 * ordering and range rules are applied by the create and update requests that hold a list of
 * these.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.DoorHolidayTimeZonesService
{
    public class DoorHolidayTimeSpanRequest
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		public int StartTime { get; set; }

		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		public int StopTime { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public DoorTimeZoneMode Mode { get; set; }
    }
}
