using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.ElevatorsService
{
    /// <summary>
    /// Input model for adding an elevator to an elevator panel, with its floors numbered from
    /// StartingFloorNumber (a negative start lets the floors be made automatically).
    /// </summary>
    public class AddElevator
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }

        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int ParentPanelId { get; set; }

        public int NumberOfFloors { get; set; }
        public int StartingFloorNumber { get; set; }
        public bool ButtonSensing { get; set; }
    }
}
