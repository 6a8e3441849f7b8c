/*
 * The user holiday time-zone rows of one ODM panel, checked and ordered as the door holiday
 * time-zone rows are (at most 200 rows, one panel, no repeated Index/Hour/Min).
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable;

public class ODMUserHolidayTimeZoneTableCollection : TableCollection<ODMUserHolidayTimeZoneTable>
{
  public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
  {
    var results = new List<ValidationResult>();
    results.Add(ValidateMaxCapacity(200));
    results.Add(ValidateColumnShouldbeConsistent(nameof(ODMUserHolidayTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
    if (this.Select(a => a.Index.ToString("D4") + a.Hour.ToString("D4") + a.Min.ToString("D4")).GroupBy(i => i).Where(g => g.Count() > 1).Any())
      results.Add(new ValidationResult(Lang.ByteTables.TimeZone_DuplicateEntry, new List<string>() { nameof(ODMUserHolidayTimeZoneTable.Index), nameof(ODMUserHolidayTimeZoneTable.Hour), nameof(ODMUserHolidayTimeZoneTable.Min) }));
    else
      results.Add(ValidationResult.Success!);
    results.AddRange(ValidateChildObjects());
    return results;
  }

  public override IOrderedEnumerable<ODMUserHolidayTimeZoneTable> AsOrdered() => this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);

  public ODMUserHolidayTimeZoneTableCollection() { }
  public ODMUserHolidayTimeZoneTableCollection(IEnumerable<ODMUserHolidayTimeZoneTable> data) : base(data) { }

  /// <summary>
  /// An empty table gets one default row at index 0, 00:00, mode 0, as the door holiday table does.
  /// </summary>
  public ODMUserHolidayTimeZoneTableCollection(uint panelId, IEnumerable<ODMUserHolidayTimeZoneTable> data) : base(data)
  {
    if (Data.Count == 0)
      Data.Add(new ODMUserHolidayTimeZoneTable { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0 });
  }
}
