/*
 * Input model for creating a site, checked by data-annotation attributes whose error messages come
 * from the Validation resource type.
 */
using CommonValidators;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.SitesService;

public class AddSite
{
    /// <summary>
    /// Name must be 2 to 64 characters and may not contain any listed character. The comma is
    /// banned here but allowed in Description.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
    public string Name { get; set; }

    /// <summary>
    /// Description has no Required attribute, so it may be omitted. When given, it is capped at 255
    /// characters.
    /// </summary>
    [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
    public string Description { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    public string TimeZone { get; set; }

    /// <summary>
    /// Because this is a non-nullable int, an omitted value binds as 0, which Required accepts
    /// since it only rejects null.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    public int PartitionId { get; set; }
}
