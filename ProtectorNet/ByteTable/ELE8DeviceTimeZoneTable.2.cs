/*
 * Holds one time-zone entry for an elevator relay: the owning customer and panel, the relay's
 * expander and local index, a day, hour and minute, and a state value. DataAnnotations attributes
 * on the properties carry the checks, and Validate adds none of its own. Index is not stored but
 * derived from ExpanderIndex and RelayIndex on every read.
 */
namespace ProtectorNet.ByteTable;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

[DataContract]
public class ELE8DeviceTimeZoneTable : IValidatableObject
{
    /// <summary>
    /// Always returns an empty list, so any validation failures come only from the property
    /// attributes.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        List<ValidationResult> validationResults = new List<ValidationResult>();
        return validationResults;
    }//===================================================================

    [Key]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
               ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int Id { get; set; }

    /// <summary>
    /// An int can never be null, so Required is met by any value, including 0; it is the Range of 1
    /// or more that rejects 0 here and on PanelId.
    /// </summary>
    [Range(minimum: 1, maximum: int.MaxValue)]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
               ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int CustomerId { get; set; }

    [Range(minimum: 1, maximum: int.MaxValue)]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int PanelId { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
               ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int ExpanderIndex { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
           ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int RelayIndex { get; set; }

    /// <summary>
    /// The value must be a defined System.DayOfWeek member, numbered 0 for Sunday through 6 for
    /// Saturday; 7 fails.
    /// </summary>
    [EnumDataType(typeof(System.DayOfWeek))]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
           ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int DayOfWeek { get; set; }

    /// <summary>
    /// Together with Min this allows times from 00:00 through 23:59.
    /// </summary>
    [Range(minimum: 0, maximum: 23, ErrorMessageResourceName = nameof(Validation.AttributeRange),
        ErrorMessageResourceType = typeof(Validation))]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
               ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int Hour { get; set; }


    [Range(minimum: 0, maximum: 59, ErrorMessageResourceName = nameof(Validation.AttributeRange),
        ErrorMessageResourceType = typeof(Validation))]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
               ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int Min { get; set; }

    /// <summary>
    /// Accepted only if the int matches a defined FloorTimeZoneMode value.
    /// </summary>
    [EnumDataType(typeof(FloorTimeZoneMode))]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
           ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int TimeSpanState { get; set; }

    /// <summary>
    /// Has no setter and stores nothing, so changing ExpanderIndex or RelayIndex changes what this
    /// returns on the next read.
    /// </summary>
    [DataMember]
    public int Index
    {
        get
        {
            return ElevatorHelpers.ConvertLocalRelayIndexToGlobalIndex(ExpanderIndex, RelayIndex);
        }
    }
}//=======================================================================
