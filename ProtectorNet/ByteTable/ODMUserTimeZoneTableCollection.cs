/*
 * Holds the time-zone schedule rows for one panel and defines how they are checked and ordered.
 * Validate collects three kinds of results: a capacity limit of 2040 rows, a single PanelId across
 * all rows, and each row's own validation. AsOrdered sorts by Index, then DayOfWeek, Hour and Min.
 * The panel-aware constructor gives an empty input one default row per weekday.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;

namespace ProtectorNet.ByteTable
{
    public class ODMUserTimeZoneTableCollection : TableCollection<ODMUserTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {

            List<ValidationResult> validations = new();
            validations.Add(ValidateMaxCapacity(2040));
            // The first row's PanelId is the reference every row must match; an empty collection
            // uses 0, so there is nothing to disagree with.
            validations.Add(ValidateColumnShouldbeConsistent(nameof(ODMUserTimeZoneTable.PanelId), m => m.PanelId, Count > 0 ? this[0].PanelId : 0));
            validations.AddRange(ValidateChildObjects());

            return validations;
        }
        public override IOrderedEnumerable<ODMUserTimeZoneTable> AsOrdered()
        {
            return this
                .OrderBy(a => a.Index)
                .ThenBy(a => a.DayOfWeek)
                .ThenBy(a => a.Hour)
                .ThenBy(a => a.Min);
        }
        public ODMUserTimeZoneTableCollection() { }
        public ODMUserTimeZoneTableCollection(IEnumerable<ODMUserTimeZoneTable> data) : base(data) { }

        public ODMUserTimeZoneTableCollection(uint panelId, IEnumerable<ODMUserTimeZoneTable> data) : base(data)
        {
            // Seeding happens only when the incoming data is empty. It adds seven rows for
            // DayOfWeek 0 to 6, all with Index 0, time 00:00 and Mode 0, so a new panel always
            // starts with a full week under index 0.
            if (Data.Count == 0)
            {
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 0 });
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 1 });
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 2 });
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 3 });
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 4 });
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 5 });
                Data.Add(new ODMUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = 6 });
            }
        }

    }
}
