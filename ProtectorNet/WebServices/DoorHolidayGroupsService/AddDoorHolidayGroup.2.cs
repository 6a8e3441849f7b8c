/*
 * Input for adding a door holiday group, checked by data-annotation attributes with error messages
 * from the Validation resources.
 */
using CommonValidators;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.DoorHolidayGroupsService {
    public class AddDoorHolidayGroup {
        /// <summary>
        /// Name must be present and 2 to 60 characters long; unlike Description, it also rejects
        /// commas.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// StringLength accepts null, so Description is optional.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~'})]
        public string Description { get; set; }

        /// <summary>
        /// Required rejects only a null array, so an empty array still passes.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }
    }
}
