/*
 * Holds output holiday time zone rows, checks them as a set and orders them for formatting.
 * Validate caps the table at 250 rows, requires one PanelId across all rows, rejects repeated
 * Index, Hour and Min combinations and then runs each row's own validation; AsOrdered sorts by
 * Index, Hour and Min.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Standard collection container for Output Holiday time zone table
    /// </summary>
    public class IO64OutputHolidayTimeZoneTableCollection : TableCollection<IO64OutputHolidayTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            validationResults.Add(ValidateMaxCapacity(250));
            // PanelId is compared with the first row's value, or with 0 when the table is empty.
            validationResults.Add(ValidateColumnShouldbeConsistent(nameof(IO64OutputHolidayTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));


            // Each row becomes a fixed-width key of three 4-digit fields, so Index 3, Hour 8, Min
            // 30 gives 000300080030; any key seen twice marks a duplicate.
            if (this.Select(i => i.Index.ToString("D4") + i.Hour.ToString("D4") + i.Min.ToString("D4"))
            .GroupBy(i => i)
            .Where(g => g.Count() > 1)
            .Any())
            {
                validationResults.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry, new List<string> { "Index", "Hour", "Min" }));
            }
            else
            {
                // Success is added so the list holds one result for the duplicate check either
                // way.
                validationResults.Add(ValidationResult.Success);
            }

            validationResults.AddRange(ValidateChildObjects());

            return validationResults;
        }

        public override System.Linq.IOrderedEnumerable<IO64OutputHolidayTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index)
                     .ThenBy(a => a.Hour)
                    .ThenBy(a => a.Min);
        }

        public IO64OutputHolidayTimeZoneTableCollection()
        {

        }

        public IO64OutputHolidayTimeZoneTableCollection(IEnumerable<IO64OutputHolidayTimeZoneTable> data) : base(data)
        {
        }

        public IO64OutputHolidayTimeZoneTableCollection(uint panelId, IEnumerable<IO64OutputHolidayTimeZoneTable> data) : base(data)
        {
            // With a panel id but no rows, a single all-zero row for that panel is added, so a
            // table built this way has at least one row; the other constructors add nothing.
            if (Data.Count == 0)
            {
                Data.Add(new IO64OutputHolidayTimeZoneTable()
                {
                    PanelId = (int)panelId,
                    Index = 0,
                    Hour = 0,
                    Min = 0,
                    Mode = 0,
                });
            }
        }
    }
}
