/*
 * Holds the holiday time-zone rows for one panel, checks them as a set and gives the fixed order
 * the formatter writes them in. Validation checks a limit of 200 rows, a single PanelId and unique
 * Index/Hour/Min keys, then validates each row; AsOrdered sorts by Index, then Hour, then Min.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceHolidayTimeZoneTableCollection : TableCollection<ELE8DeviceHolidayTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.Add(this.ValidateMaxCapacity(200));
            // The first row's PanelId is the reference value, and an empty collection compares
            // against 0.
            results.Add(this.ValidateColumnShouldbeConsistent(nameof(ELE8DeviceHolidayTimeZoneTable.PanelId), a => a.PanelId, (this.Count > 0 ? this[0].PanelId : 0)));

            // Builds a key from zero-padded fields, e.g. Index 3, Hour 8, Min 30 gives
            // "000300080030"; any key seen more than once yields a single error naming all three
            // members.
            var q = this.Select(a => $"{a.Index:D4}{a.Hour:D4}{a.Min:D4}").GroupBy(g => g).Where(g => g.Count() > 1);

            if (q.Any())
                results.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry, new List<string>() { nameof(ELE8DeviceHolidayTimeZoneTable.Index), nameof(ELE8DeviceHolidayTimeZoneTable.Hour), nameof(ELE8DeviceHolidayTimeZoneTable.Min) }));
            else
                results.Add(ValidationResult.Success);

            results.AddRange(this.ValidateChildObjects());

            return results;
        }

        public override IOrderedEnumerable<ELE8DeviceHolidayTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index)
                .ThenBy(a => a.Hour)
                .ThenBy(a => a.Min);
        }

        public ELE8DeviceHolidayTimeZoneTableCollection() : base() { }
        public ELE8DeviceHolidayTimeZoneTableCollection(IEnumerable<ELE8DeviceHolidayTimeZoneTable> data) : base(data) { }

        public ELE8DeviceHolidayTimeZoneTableCollection(uint panelId, IEnumerable<ELE8DeviceHolidayTimeZoneTable> data) : base(data)
        {
            // An empty input gets one all-zero row for the given panel, so the collection built
            // here is never empty.
            if (Data.Count == 0)
                Data.Add(new ELE8DeviceHolidayTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0 });
        }
    }
}
