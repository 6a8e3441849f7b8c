/*
 * Defines one time-zone span row and the collection that validates and orders those rows for the
 * formatter. Building the collection from data numbers each run of equal TimeZoneId into Index,
 * which the formatter groups by; the parameterless constructor skips this, leaving Index at its
 * default of 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable;

[DataContract]
public class PRSInputTimeZoneTable : IValidatableObject
{
    /// <summary>
    /// A row accepts any values, so this returns an empty list.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        List<ValidationResult> results = [];
        return results;
    }

    public int CustomerId { get; set; }
    public int PanelId { get; set; }
    public int DayOfWeek { get; set; }
    public int Hour { get; set; }
    public int Min { get; set; }
    public int TimeSpanState { get; set; }
    public int TimeZoneId { get; set; }

    public int Index { get; set; }

}

public class PRSInputTimeZoneTableCollection : TableCollection<PRSInputTimeZoneTable>
{
    void PopulateIndexValues()
    {
        // Index rises whenever TimeZoneId differs from the previous row in stored order, so ids 7,
        // 7, 9, 7 get 0, 0, 1, 2; the -1 means no row has been seen yet.
        int index = 0;
        int lastTimeZoneId = -1;
        foreach (var item in this.Data)
        {
            if (lastTimeZoneId == -1) lastTimeZoneId = item.TimeZoneId;
            else if (lastTimeZoneId != item.TimeZoneId)
            {
                lastTimeZoneId = item.TimeZoneId;
                index++;
            }
            item.Index = index;
        }
    }

    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        List<ValidationResult> results = new List<ValidationResult>();
        // Every row must share the first row's PanelId, and an empty collection compares against
        // 0.
        results.Add(ValidateColumnShouldbeConsistent(nameof(PRSInputTimeZoneTable.PanelId), (a) => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));


        List<ValidationResult> results1 = results;


        // Spans are counted per time zone and day, because six or more spans at three bytes each
        // would need more than the 16 bytes the formatter gives each day.
        foreach (var item in this.GroupBy((a) => new { Index = a.TimeZoneId, DOW = a.DayOfWeek })
                     .Where(g => g.Count() > 5))
        {
            results1.Add(new ValidationResult(string.Format(Lang.ByteTables.TimeZone_ExceededSpans, item.Key.Index, (DayOfWeek)item.Key.DOW,
                item.Count(), 5)));
        }

        results1.AddRange(ValidateChildObjects());
        return results1;
    }

    public override IOrderedEnumerable<PRSInputTimeZoneTable> AsOrdered()
    {
        // This order matches the byte layout the formatter writes.
        return this.OrderBy((a) => a.TimeZoneId).ThenBy((a) => a.DayOfWeek).ThenBy((a) => a.Hour).ThenBy((a) => a.Min);
    }

    public PRSInputTimeZoneTableCollection()
    {

    }

    public PRSInputTimeZoneTableCollection(IEnumerable<PRSInputTimeZoneTable> data) : base(data)
    {
        PopulateIndexValues();
    }

    public PRSInputTimeZoneTableCollection(uint panelId, IEnumerable<PRSInputTimeZoneTable> data) : base(data)
    {
        PopulateIndexValues();
    }
}
