/*
 * Declares the validation rules for a request to add a user holiday group. Model validation checks
 * these attributes, and failure messages come from the Validation resource strings.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using CommonValidators;

namespace ProtectorNet.WebServices.UserHolidayGroupsService
{
    public class AddUserHolidayGroup
    {
        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any of the listed characters,
        /// including the comma.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional, up to 255 characters, and uses the same banned set as Name
        /// except that commas are allowed.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~')]
        public string Description { get; set; }

        /// <summary>
        /// Required only rejects null here, so an empty array still passes.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }
    }
}
