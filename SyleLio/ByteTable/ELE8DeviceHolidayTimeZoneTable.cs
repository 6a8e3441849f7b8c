using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Defines the <see cref="ELE8DeviceHolidayTimeZoneTable" />
/// </summary>
[DataContract]
public class ELE8DeviceHolidayTimeZoneTable : IValidatableObject
{
    /// <summary>
    /// The Validate
    /// </summary>
    /// <param name="validationContext">The validationContext<see cref="ValidationContext"/></param>
    /// <returns>The <see cref="IEnumerable{ValidationResult}"/></returns>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {

        // There are no cross-field checks, so the property attributes carry all the rules. Index
        // allows 0 to 49, which is 50 slots. Hour 0 to 23 with Min 0 to 59 gives times from 00:00
        // to 23:59. Mode must be a defined FloorTimeZoneMode value. When the standard Validator
        // checks all properties, this method runs only after every attribute has passed, so
        // anything added here can rely on those ranges.
        var errors = new List<ValidationResult>();

        return errors;
    }

    /// <summary>
    /// Gets or Sets the CustomerId
    /// </summary>
    [Key]
    [DataMember]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Range(1, int.MaxValue)]
    public int CustomerId
    {
        // The range starts at 1, so the default of 0 fails validation and a customer id must
        // always be set.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the PanelId.
    /// </summary>
    [DataMember]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Range(1, int.MaxValue)]
    public int PanelId { get; set; }

    /// <summary>
    /// Gets or Sets the Index
    /// </summary>
    [Key]
    [Column(Order = 2)]
    [DataMember]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Range(0d, 49d)]
    public long Index { get; set; }

    /// <summary>
    /// Gets or Sets the Hour
    /// </summary>
    [Key]
    [Column(Order = 3)]
    [DataMember]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Range(0, 23, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
    public int Hour { get; set; }

    /// <summary>
    /// Gets or Sets the Min
    /// </summary>
    [Key]
    [Column(Order = 4)]
    [DataMember]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Range(0, 59, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
    public int Min { get; set; }

    /// <summary>
    /// Gets or Sets the Mode
    /// </summary>
    [DataMember]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [EnumDataType(typeof(FloorTimeZoneMode))]
    public int Mode { get; set; }
}
