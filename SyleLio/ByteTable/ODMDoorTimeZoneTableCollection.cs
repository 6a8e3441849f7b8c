/*
 * Holds a panel's door time-zone rows, checks them and gives them a fixed order. Validate requires
 * one PanelId across all rows, limits each index and day pair to 40 rows, then runs the rows' own
 * checks. AsOrdered sorts by index, day, hour and minute. The panel constructor seeds a default
 * week when it is given no rows.
 */
namespace ProtectorNet.ByteTable;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

public class ODMDoorTimeZoneTableCollection : TableCollection<ODMDoorTimeZoneTable>
{
    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var validationResults = new List<ValidationResult>();
        // The first row's PanelId is the value every row is compared against; an empty collection
        // passes 0 as that value.
        validationResults.Add(ValidateColumnShouldbeConsistent(nameof(ODMDoorTimeZoneTable.PanelId),
            (a) => a.PanelId, Count > 0 ? this[0].PanelId : 0));

        // Each group is one time zone on one day, so the 40 limit counts spans per day. For
        // example, 41 rows with Index 2 and DayOfWeek 1 give one error, and the day is reported as
        // Monday because the key is cast to System.DayOfWeek.
        foreach (var group in this.GroupBy(a => new { a.Index, DOW = a.DayOfWeek }))
        {
            if (group.Count() > 40)
                validationResults.Add(new ValidationResult($"{string.Format(ByteTables.TimeZone_ExceededSpans, group.Key.Index,
                    (DayOfWeek)group.Key.DOW, group.Count(), 40u)}"));
        }

        validationResults.AddRange(ValidateChildObjects());
        return validationResults;
    }

    /// <summary>
    /// Keys go from coarsest to finest, so the rows of one zone and day come out in time order.
    /// </summary>
    public override IOrderedEnumerable<ODMDoorTimeZoneTable> AsOrdered() =>
        this.OrderBy(a => a.Index).ThenBy(a => a.DayOfWeek).ThenBy(a => a.Hour).ThenBy(a => a.Min);

    public ODMDoorTimeZoneTableCollection()
    {
    }

    public ODMDoorTimeZoneTableCollection(IEnumerable<ODMDoorTimeZoneTable> data) : base(data)
    {
    }

    /// <summary>
    /// Only when the given data is empty, seven rows are added for Index 0, one for each DayOfWeek
    /// from 0 to 6 (Sunday to Saturday), each at 00:00 with TimeSpanState 0. The uint panelId is
    /// cast to int, so values above int.MaxValue become negative.
    /// </summary>
    public ODMDoorTimeZoneTableCollection(uint panelId, IEnumerable<ODMDoorTimeZoneTable> data) : base(data)
    {
        if (Data.Count == 0)
        {
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 0
            });
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 1
            });
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 2
            });
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 3
            });
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 4
            });
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 5
            });
            Data.Add(new ODMDoorTimeZoneTable
            {
                PanelId = (int)panelId,
                Index = 0,
                Hour = 0,
                Min = 0,
                TimeSpanState = 0,
                DayOfWeek = 6
            });
        }
    }
}
