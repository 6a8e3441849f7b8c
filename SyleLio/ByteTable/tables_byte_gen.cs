/*
 * Defines serializable, validatable row types for door holiday time-zone, door OTR and door
 * time-zone byte tables, with most rules given as data-annotation attributes (required, ranges,
 * keys, enum types). Each row's Validate adds nothing beyond those attributes, so table-wide
 * checks sit in the collection classes built on TableCollection: a capacity limit, a PanelId check
 * against the first row, duplicate detection, then ValidateChildObjects. AsOrdered sorts each
 * collection by its identifying columns. The constructors that take a panel id add one default or
 * placeholder row when the supplied data is empty, so those tables always hold at least one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Dapper;
using ProtectorNet.ByteTable;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable;

// ODMByteTables

#region ODMDoorHolidayTimeZoneTable

[DataContract]
public class ODMDoorHolidayTimeZoneTable : IValidatableObject
{
  /// <summary>
  /// Returns an empty list, so this row adds no checks beyond its property attributes.
  /// </summary>
  public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    var results = new List<ValidationResult>();

    return results;
  }

  [Key] [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int CustomerId { get; set; }
  [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int PanelId { get; set; }
  /// <summary>
  /// Index is a long checked against 0 to 49 with double bounds; with Hour and Min it forms the key
  /// that the collection's duplicate check and ordering both use.
  /// </summary>
  [Key] [Column(Order = 2)] [Range(0d, 49d)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public long Index { get; set; }
  [Key] [Column(Order = 3)] [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Hour { get; set; }
  [Key] [Column(Order = 4)] [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Min { get; set; }
  [EnumDataType(typeof(DoorTimeZoneMode))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Mode { get; set; }
}

public class ODMDoorHolidayTimeZoneTableCollection : TableCollection<ODMDoorHolidayTimeZoneTable>
{
  public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    var results = new List<ValidationResult>();

    results.Add(ValidateMaxCapacity(200));
    // The expected PanelId is taken from the first row; an empty collection passes 0.
    results.Add(ValidateColumnShouldbeConsistent(nameof(ODMDoorHolidayTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
    // Each row becomes one string of three zero-padded four-digit fields, so Index 3, Hour 7, Min
    // 30 gives "000300070030". The padding keeps the fields apart: unpadded, Index 1 Hour 12 and
    // Index 11 Hour 2 would both begin "112". Any string seen twice marks a duplicate. Either way
    // one result is added, so this check always adds exactly one entry.
    if (this.Select(a => a.Index.ToString("D4") + a.Hour.ToString("D4") + a.Min.ToString("D4")).GroupBy(i => i).Where(g => g.Count() > 1).Any())
      results.Add(new ValidationResult(Lang.ByteTables.TimeZone_DuplicateEntry, new List<string>() { nameof(ODMDoorHolidayTimeZoneTable.Index), nameof(ODMDoorHolidayTimeZoneTable.Hour), nameof(ODMDoorHolidayTimeZoneTable.Min) }));
    else
      results.Add(ValidationResult.Success!);

    results.AddRange(ValidateChildObjects());
    return results;
  }

  /// <summary>
  /// Sorts by the same three columns that the duplicate check compares.
  /// </summary>
  public override IOrderedEnumerable<ODMDoorHolidayTimeZoneTable> AsOrdered() => this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
  
  public ODMDoorHolidayTimeZoneTableCollection() { }
  public ODMDoorHolidayTimeZoneTableCollection(IEnumerable<ODMDoorHolidayTimeZoneTable> data) : base(data) { }
  /// <summary>
  /// The uint panel id is cast to int, and in an unchecked context values above int.MaxValue wrap
  /// to negative numbers. When data is empty, one all-zero row for that panel is added, and
  /// CustomerId is left at 0.
  /// </summary>
  public ODMDoorHolidayTimeZoneTableCollection(uint panelId, IEnumerable<ODMDoorHolidayTimeZoneTable> data) : base(data)
  {
    if (Data.Count == 0)
      Data.Add(new ODMDoorHolidayTimeZoneTable
      {
        PanelId = (int)panelId,
        Index = 0,
        Hour = 0,
        Min = 0,
        Mode = 0
      });
  }
}

#endregion

#region ODMDoorOTRTable

[DataContract]
public class ODMDoorOTRTable : IValidatableObject
{
  public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    var results = new List<ValidationResult>();

    return results;
  }

  /// <summary>
  /// Set only through CreatePlaceHolder, because no other member writes this private field.
  /// </summary>
  private bool isPlaceHolder = false;

  public static ODMDoorOTRTable CreatePlaceHolder(int panelId)
  {
    return new ODMDoorOTRTable
    {
      PanelId = panelId,
      isPlaceHolder = true,
      StartTime = new DateTime(2012, 1, 1, 0, 0, 0, DateTimeKind.Unspecified),
      StopTime = new DateTime(2012, 1, 1, 0, 0, 1, DateTimeKind.Unspecified),
      Mode = 0
    };
  }

  /// <summary>
  /// Not marked DataMember, so data-contract serialization does not carry this flag and a
  /// deserialized row reads false.
  /// </summary>
  public bool IsPlaceHolder => isPlaceHolder;
  [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int CustomerId { get; set; }
  [Range(0d, 7d)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int DoorNum { get; set; }
  [Key] [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int DeviceId { get; set; }
  [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int PanelId { get; set; }
  [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public DateTime StartTime { get; set; }
  [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public DateTime StopTime { get; set; }
  [EnumDataType(typeof(DoorTimeZoneMode))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Mode { get; set; }
}

public class ODMDoorOTRTableCollection : TableCollection<ODMDoorOTRTable>
{
  public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    var results = new List<ValidationResult>();

    results.Add(ValidateColumnShouldbeConsistent(nameof(ODMDoorOTRTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));

    // Capacity is counted per door, not for the whole table: 40 rows split 20 and 20 across two
    // doors passes the limit of 32, while 33 rows on one door do not.
    foreach (var group in this.GroupBy(a => a.DoorNum))
      results.Add(ValidateMaxCapacity(group, 32));
    results.AddRange(ValidateChildObjects());

    return results;
  }

  /// <summary>
  /// Rows are sorted by door and then by start time, and IsPlaceHolder plays no part in the order.
  /// </summary>
  public override IOrderedEnumerable<ODMDoorOTRTable> AsOrdered() => this.OrderBy(a => a.DoorNum).ThenBy(a => a.StartTime);
  
  public ODMDoorOTRTableCollection() { }
  public ODMDoorOTRTableCollection(IEnumerable<ODMDoorOTRTable> data) : base(data) { }
  /// <summary>
  /// An empty input gets one placeholder row for the given panel. Any non-empty input is kept as it
  /// is.
  /// </summary>
  public ODMDoorOTRTableCollection(uint panelId, IEnumerable<ODMDoorOTRTable> data) : base(data)
  {
    if (Data.Count == 0)
      Data.Add(ODMDoorOTRTable.CreatePlaceHolder((int)panelId));
  }
}

#endregion

#region ODMDoorTimeZoneTable

[DataContract]
public class ODMDoorTimeZoneTable : IValidatableObject
{
  public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    var results = new List<ValidationResult>();

    return results;
  }

  /// <summary>
  /// Together with Index, CustomerId forms the key, and the Column Order values set their sequence.
  /// </summary>
  [Key] [Column(Order = 1)] [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int CustomerId { get; set; }
  [Range(1, int.MaxValue)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int PanelId { get; set; }
  [Key] [Column(Order = 2)] [Range(0d, 7d)] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Index { get; set; }
  /// <summary>
  /// The property shares its name with System.DayOfWeek, and values are checked against that enum,
  /// so 0 is Sunday through 6 for Saturday.
  /// </summary>
  [EnumDataType(typeof(DayOfWeek))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int DayOfWeek { get; set; }
  [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Hour { get; set; }
  [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int Min { get; set; }
  /// <summary>
  /// Despite its name, this value is checked against DoorTimeZoneMode, the same enum the other
  /// tables use for Mode.
  /// </summary>
  [EnumDataType(typeof(DoorTimeZoneMode))] [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))] [DataMember] public int TimeSpanState { get; set; }
}

#endregion
