/*
 * Validates and orders the time-zone rows for one panel before the formatter packs them into flash
 * banks. AsOrdered sorts by Index, then day, hour and minute, which is the order in which the
 * formatter writes entries.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserTimeZoneTableCollection : TableCollection<ELE8UserTimeZoneTable>
    {

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            // Allows up to 2040 rows and requires every PanelId to match the first row's, or 0
            // when empty. It also appends each row's own validation results.
            results.Add(ValidateMaxCapacity(2040));
            results.Add(ValidateColumnShouldbeConsistent(nameof(ELE8UserTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            results.AddRange(ValidateChildObjects());
            return results;
        }

        public override IOrderedEnumerable<ELE8UserTimeZoneTable> AsOrdered()
        {
            // Sorting by Index first, then DayOfWeek, keeps the entries of one day of one index
            // next to each other and in hour-then-minute order.
            return this
                .OrderBy(_ => _.Index)
                .ThenBy(_ => _.DayOfWeek)
                .ThenBy(_ => _.Hour)
                .ThenBy(_ => _.Min)
                ;
        }


        public ELE8UserTimeZoneTableCollection() : base()
        {
        }

        public ELE8UserTimeZoneTableCollection(IEnumerable<ELE8UserTimeZoneTable> data) : base(data)
        {
        }

        public ELE8UserTimeZoneTableCollection(uint panelId, IEnumerable<ELE8UserTimeZoneTable> data) : base(data)
        {
            // When no rows are given, adds seven placeholder rows, one per day from Sunday to
            // Saturday, all at Index 0 with hour, minute and mode 0. The formatter therefore
            // receives a non-empty list with every day of Index 0 present.
            if (Data.Count == 0)
            {
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Sunday });
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Monday });
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Tuesday });
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Wednesday });
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Thursday });
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Friday });
                Data.Add(new ELE8UserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Saturday });
            }
        }
    }
}
