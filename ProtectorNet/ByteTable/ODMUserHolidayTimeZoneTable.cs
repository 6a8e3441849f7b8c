/*
 * One row of an ODM panel's user holiday time-zone table: a switch point (hour, minute, mode) of
 * the holiday time zone at Index, as the door holiday time-zone rows are.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable;

[DataContract]
public class ODMUserHolidayTimeZoneTable : IValidatableObject
{
  /// <summary>
  /// Adds no row-level checks of its own, so a row is checked only through the attributes below and
  /// through its collection's checks on capacity, one panel and repeated Index/Hour/Min.
  /// </summary>
  public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    return new List<ValidationResult>();
  }

  /// <summary>
  /// CustomerId, Index, Hour and Min are all marked Key, so one row is identified by those four
  /// together; PanelId is not among them.
  /// </summary>
  [Key] [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int CustomerId { get; set; }
  [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int PanelId { get; set; }
  /// <summary>
  /// The formatter puts each Index in its own 16-byte slot at Index * 16, so Index 49 starts at
  /// byte 784.
  /// </summary>
  [Key] [Column(Order = 2)] [Range(0d, 49d)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public long Index { get; set; }
  /// <summary>
  /// The formatter writes Hour and Min as one byte each, after the slot's earlier entries.
  /// </summary>
  [Key] [Column(Order = 3)] [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Hour { get; set; }
  [Key] [Column(Order = 4)] [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Min { get; set; }
  /// <summary>
  /// Stored as an int but must be a defined UserTimeZoneMode value; the formatter casts it to one
  /// byte.
  /// </summary>
  [EnumDataType(typeof(UserTimeZoneMode))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Mode { get; set; }
}
