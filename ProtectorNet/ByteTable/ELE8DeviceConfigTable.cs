/*
 * Holds the settings for one device entry and checks them through data annotations, with error
 * messages taken from the Validation resources. The attribute rules are the only checks, because
 * Validate returns no results of its own.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable;

public class ELE8DeviceConfigTable : IValidatableObject
{
    public ELE8DeviceConfigTable()
    {
        // New entries start enabled, while the other properties keep their type defaults, so
        // DeviceAddress starts at 0.
        Enabled = true;
    }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Stays empty, so callers always get an empty sequence here.
        var results = new List<ValidationResult>();

        return results;
    }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    public DeviceType DeviceType { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Range(0, 7, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
    public byte DeviceAddress { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    public bool Enabled { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    public byte DeviceConfigIndex { get; set; }
}
