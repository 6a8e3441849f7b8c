/*
 * Holds the holiday group rows of one panel and checks them. Validation checks that every row
 * carries the same PanelId, that no GroupIndex/LocalIndex pair appears twice, and then runs each
 * row's own checks. AsOrdered sorts rows by group, then local index, then calendar date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable;

public class IO64DeviceHolidayGroupTableCollection : TableCollection<IO64DeviceHolidayGroupTable>
{
    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var results = new List<ValidationResult>
        {
            ValidateColumnShouldbeConsistent(nameof(IO64DeviceHolidayGroupTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0)
        };

        // Packs the pair into one key, e.g. group 2, local 5 becomes 2005. Pairs stay distinct
        // only while LocalIndex is below 1000.
        if (this.GroupBy(a => a.GroupIndex * 1000 + a.LocalIndex).Where(a => a.Count() > 1).Any())
        {
            results.Add(new ValidationResult(ByteTables.Holiday_DuplicateIndex, new List<string> { "HolidayNum", "Index" }));
        }
        else
        {
            // ValidationResult.Success is null, so callers reading the list can meet null entries.
            results.Add(ValidationResult.Success);
        }

        results.AddRange(ValidateChildObjects());

        return results;
    }

    public override IOrderedEnumerable<IO64DeviceHolidayGroupTable> AsOrdered()
    {
        // Year before Month before Date puts rows within a pair in calendar order.
        return this.OrderBy(a => a.GroupIndex)
                .ThenBy(a => a.LocalIndex)
                .ThenBy(a => a.Year)
                .ThenBy(a => a.Month)
                .ThenBy(a => a.Date);
    }

    public IO64DeviceHolidayGroupTableCollection()
    {

    }

    public IO64DeviceHolidayGroupTableCollection(IEnumerable<IO64DeviceHolidayGroupTable> data) : base(data)
    {

    }

    /// <summary>
    /// panelId is only used for the placeholder row, so non-empty input keeps its own PanelId
    /// values.
    /// </summary>
    public IO64DeviceHolidayGroupTableCollection(uint panelId, IEnumerable<IO64DeviceHolidayGroupTable> data) : base(data)
    {
        // An empty input gets one placeholder row: group 0, local 0, 1 Jan 2009, with no time
        // zones.
        if (Data.Count == 0)
        {
            Data.Add(new IO64DeviceHolidayGroupTable
            {
                PanelId = (int)panelId,
                GroupIndex = 0,
                LocalIndex = 0,
                Date = 1,
                Month = 1,
                Year = 2009,
                InputTimeZoneIndex = null,
                OutputTimeZoneIndex = null
            });
        }
    }
}
