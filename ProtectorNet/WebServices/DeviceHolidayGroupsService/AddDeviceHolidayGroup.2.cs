/*
 * Defines the request body for adding a device holiday group, with data annotation rules on its
 * name, description and partition list; error messages come from Lang.Validation resources.
 */
using CommonValidators;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    public class AddDeviceHolidayGroup
    {
        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any listed character; this list also
        /// bans '~' and ',', which Description allows.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(Lang.Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional, with no minimum length and at most 255 characters.
        /// </summary>
        [StringLength(255, ErrorMessageResourceType = typeof(Lang.Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"')]
        public string Description { get; set; }
        
        /// <summary>
        /// Required only rejects a null array, so an empty array passes this check.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        public int[] PartitionIds { get; set; }
    }
}
