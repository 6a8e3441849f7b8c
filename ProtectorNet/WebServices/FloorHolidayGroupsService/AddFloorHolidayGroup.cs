/*
 * Request body for adding a floor holiday group, checked by data-annotation attributes whose error
 * messages come from the Validation resource class.
 */
using CommonValidators;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService;

public class AddFloorHolidayGroup
{
    /// <summary>
    /// A null name fails Required, and a 1-character or 61-character name fails StringLength.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [StringLength(60,
        MinimumLength = 2,
        ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
        ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
    public string Name { get; set; }

    /// <summary>
    /// There is no Required here, so a null description is accepted; unlike Name's list, this list
    /// omits the comma.
    /// </summary>
    [StringLength(255,
        ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
        ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~')]
    public string Description { get; set; }

    /// <summary>
    /// Required only rejects null, so an empty array still passes.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    public int[] PartitionIds { get; set; }
}
