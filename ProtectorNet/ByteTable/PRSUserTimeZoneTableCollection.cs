using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Weekly schedule rows of a PRS master. PRSUserTimeZoneTableFormatter packs these into the bank
    /// image, and UserConflictMerger adds the merged schedules of conflicting readers or floors.
    /// </summary>
    public class PRSUserTimeZoneTableCollection : TableCollection<PRSUserTimeZoneTable>
    {

        /// <summary>
        /// The table holds at most 255 schedules of seven days with ten entries each (17850 rows, the
        /// formatter's 32 bytes a day), and every row must share the first row's PanelId.
        /// Each row's own rules are checked as well.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            results.Add(ValidateMaxCapacity(17850));
            results.Add(ValidateColumnShouldbeConsistent(nameof(PRSUserTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            results.AddRange(ValidateChildObjects());
            return results;
        }

        /// <summary>
        /// The formatter writes entries in this order and moves to a new day slot only when
        /// DayOfWeek changes. Rows for one day must therefore sit together and in time order.
        /// </summary>
        public override IOrderedEnumerable<PRSUserTimeZoneTable> AsOrdered()
        {
            return this
                .OrderBy(_ => _.Index)
                .ThenBy(_ => _.DayOfWeek)
                .ThenBy(_ => _.Hour)
                .ThenBy(_ => _.Min)
                ;
        }


        public PRSUserTimeZoneTableCollection() : base()
        {
        }

        public PRSUserTimeZoneTableCollection(IEnumerable<PRSUserTimeZoneTable> data) : base(data)
        {
        }

        public PRSUserTimeZoneTableCollection(uint panelId, IEnumerable<PRSUserTimeZoneTable> data) : base(data)
        {
            // With no rows, seven all-zero entries for Index 0 are added, one per day. They give
            // the formatter a first row to read and fill every day slot of Index 0.
            if (Data.Count == 0)
            {
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Sunday });
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Monday });
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Tuesday });
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Wednesday });
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Thursday });
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Friday });
                Data.Add(new PRSUserTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0, DayOfWeek = (int)DayOfWeek.Saturday });
            }
        }
    }
}
