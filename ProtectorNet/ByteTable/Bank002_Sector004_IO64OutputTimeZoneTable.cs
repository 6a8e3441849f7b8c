/*
 * Holds the output time-zone schedule rows for a panel and checks them as a collection. Each row
 * is one switch point, made of a day of week, hour, minute and state, inside a time zone. The
 * collection gives every row an Index that counts time zones in stored order. Validation checks
 * that all rows carry the first row's PanelId and that no zone has more than 11 spans on one day,
 * then adds the rows' own results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using Dapper;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable;

[DataContract]
public class IO64OutputTimeZoneTable : IValidatableObject
{
    [DataMember] public int CustomerId { get; set; }

    [DataMember] public int PanelId { get; set; }

    [DataMember] public int DayOfWeek { get; set; }

    [DataMember] public int Hour { get; set; }

    [DataMember] public int Min { get; set; }

    [DataMember] public int TimeSpanState { get; set; }

    [DataMember] public int TimeZoneId { get; set; }

    [DataMember] public int Index { get; set; }

    #region IValidatableObject Members

    /// <summary>
    /// A single row has no checks of its own, so the collection-level Validate does all the real
    /// checking.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return new List<ValidationResult>();
    }

    #endregion
}

public class IO64OutputTimeZoneTableCollection : TableCollection<IO64OutputTimeZoneTable>
{
    /// <summary>
    /// Index counts runs of TimeZoneId, not their values. For example, rows with TimeZoneId 5, 5,
    /// 9, 9, 12 get Index 0, 0, 1, 1, 2. A zone id that comes back after a different one starts a
    /// new Index, so rows of one zone must sit next to each other in Data.
    /// </summary>
    private void PopulateIndexValues()
    {
        var idx = 0;
        var prevTimeZoneId = -1;
        foreach (var k in Data)
        {
            // The very first row seeds prevTimeZoneId and gets Index 0.
            if (prevTimeZoneId == -1)
                prevTimeZoneId = k.TimeZoneId;
            else if (prevTimeZoneId != k.TimeZoneId)
            {
                prevTimeZoneId = k.TimeZoneId;
                idx++;
            }

            k.Index = idx;
        }
    }

    #region IValidatableObject Members

    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var result = new List<ValidationResult>();
        // With no rows the expected PanelId is 0.
        result.Add(ValidateColumnShouldbeConsistent(nameof(IO64OutputTimeZoneTable.PanelId),
            col => col.PanelId,
            Count > 0 ? this[0].PanelId : 0));

        // Groups are keyed on Index rather than TimeZoneId, so this limit relies on
        // PopulateIndexValues having run. The parameterless constructor skips it, and rows then
        // keep whatever Index they already carry.
        foreach (var g in this.GroupBy(q => new { q.Index, DOW = q.DayOfWeek }))
            if (g.Count() > 11)
                result.Add(new ValidationResult(
                    string.Format(ByteTables.TimeZone_ExceededSpans, g.Key.Index, (DayOfWeek)g.Key.DOW, g.Count(),
                        11u)));


        result.AddRange(ValidateChildObjects());
        return result;
    }

    #endregion

    public override IOrderedEnumerable<IO64OutputTimeZoneTable> AsOrdered()
    {
        return this.OrderBy(q => q.TimeZoneId).ThenBy(q => q.DayOfWeek).ThenBy(q => q.Hour).ThenBy(q => q.Min);
    }

    public IO64OutputTimeZoneTableCollection()
    {
    }

    public IO64OutputTimeZoneTableCollection(IEnumerable<IO64OutputTimeZoneTable> data) : base(data)
    {
        PopulateIndexValues();
    }

    public IO64OutputTimeZoneTableCollection(uint panelId, IEnumerable<IO64OutputTimeZoneTable> data) : base(data)
    {
        PopulateIndexValues();
    }
}
