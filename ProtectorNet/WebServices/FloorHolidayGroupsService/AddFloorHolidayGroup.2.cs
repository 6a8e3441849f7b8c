/*
 * Holds the input for adding a floor holiday group, with every rule written as a data annotation
 * attribute, so validation run over these attributes rejects bad input and reports messages looked
 * up from the Validation resources.
 */
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService
{
    /// <summary>
    /// Name needs 2 to 60 characters and none of the listed symbols, comma included; Description
    /// may be left out, is capped at 255 characters and allows commas. Required on PartitionIds
    /// rejects only null, so an empty array still passes.
    /// </summary>
    public class AddFloorHolidayGroup
    {
        /// <summary>
        /// Name
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }
        
        /// <summary>
        /// Partitions to Link
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }
    }
}
