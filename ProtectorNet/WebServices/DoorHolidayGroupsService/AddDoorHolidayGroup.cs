/*
 * Carries the fields a client sends to create a door holiday group; model validation checks each
 * property against its attributes and takes its messages from the Validation resource type.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.DoorHolidayGroupsService
{
    public class AddDoorHolidayGroup
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only strings, so "ab" is the shortest name
        /// accepted.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContain(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Not Required, so a null description passes StringLength; unlike Name, commas are
        /// allowed.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContain(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        /// <summary>
        /// Required only checks for null, so an empty array still passes.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }
    }
}
