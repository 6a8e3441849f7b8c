/*
 * Holds the weekly time-zone span rows of one panel's door schedules, checks them and hands them
 * out in a fixed order. Validate requires every row to share the first row's panel, caps each
 * index and weekday at 40 spans, then runs each row's own checks. AsOrdered sorts rows so the
 * spans for one index and day come out in time order. The constructor that takes a panel id makes
 * sure an empty set still carries that panel's id.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTable;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class ODMDoorTimeZoneTableCollection : TableCollection<ODMDoorTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            // Every row must match the first row's PanelId; with no rows the expected value is 0.
            result.Add(ValidateColumnShouldbeConsistent(nameof(ODMDoorTimeZoneTable.PanelId), (a) => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            // Spans are counted per schedule index and weekday, so one index may have up to 40
            // spans on each of its days.
            foreach (var gp in this.GroupBy(a => new { a.Index, DOW = a.DayOfWeek }))
            {
                // DayOfWeek is cast to System.DayOfWeek for the message, so 0 reads as Sunday and
                // 6 as Saturday.
                if (gp.Count() > 40)
                    result.Add(new ValidationResult(string.Format(Lang.ByteTables.TimeZone_ExceededSpans, gp.Key.Index, (DayOfWeek)gp.Key.DOW, gp.Count(), 40u)));
            }

            result.AddRange(ValidateChildObjects());

            return result;
        }

        public override IOrderedEnumerable<ODMDoorTimeZoneTable> AsOrdered()
        {
            // Sorting by index, then day, then hour, then minute puts index 2's Monday 08:00 span
            // before its Monday 17:30 span and after every index 1 row.
            return this.OrderBy((a) => a.Index).ThenBy((a) => a.DayOfWeek).ThenBy((a) => a.Hour).ThenBy((a) => a.Min);
        }

        public ODMDoorTimeZoneTableCollection() : base()
        { }

        public ODMDoorTimeZoneTableCollection(
            IEnumerable<ODMDoorTimeZoneTable> data
        ) : base(data)
        {
        }

        public ODMDoorTimeZoneTableCollection(
            uint panelId,
            IEnumerable<ODMDoorTimeZoneTable> data
        ) : base(data)
        {
            //Populates blank panels with dummy values for validation
            if (this.Data.Count == 0)
            {
                // Seven rows for index 0, one for each day 0 to 6, each at 00:00 with state 0, so
                // the PanelId check has this panel's id to compare against.
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 0 });
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 1 });
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 2 });
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 3 });
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 4 });
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 5 });
                this.Data.Add(new ODMDoorTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, TimeSpanState = 0, DayOfWeek = 6 });
            }
        }
    }
}
