using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Standard container for Input Holiday time zone table
    /// </summary>
    public class IO64InputHolidayTimeZoneTableCollection : TableCollection<IO64InputHolidayTimeZoneTable>
    {
        /// <summary>
        /// Standard data validation routine that checks, Max capacity of the table, checks wrongly entered or duplicated entry
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            // Fails once the collection holds more than 250 entries.
            validationResults.Add(ValidateMaxCapacity(250));
            // Every entry must carry the same PanelId as the first entry. An empty collection is
            // compared against zero.
            validationResults.Add(ValidateColumnShouldbeConsistent(nameof(IO64InputHolidayTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));

            // Builds a key from Index, Hour and Min, each padded to four digits, so that two
            // entries match only when all three fields match. For example, Index 1 at 7:05 gives
            // "000100070005".
            if (this.Select(i => i.Index.ToString("D4") + i.Hour.ToString("D4") + i.Min.ToString("D4"))
            .GroupBy(i => i)
            .Where(g => g.Count() > 1)
            .Any())
            {
                // A duplicate is reported once for the whole collection, not once per group, and
                // it is tied to the Index, Hour and Min members.
                validationResults.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry, new List<string> { "Index", "Hour", "Min" }));
            }
            else
            {
                // Success is added on purpose so the result list always has one entry for the
                // duplicate check.
                validationResults.Add(ValidationResult.Success);
            }

            validationResults.AddRange(ValidateChildObjects());

            return validationResults;
        }

        /// <summary>
        /// Orders the data by Index, Hour and Min
        /// </summary>
        /// <returns></returns>
        public override IOrderedEnumerable<IO64InputHolidayTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index)
                     .ThenBy(a => a.Hour)
                    .ThenBy(a => a.Min);
        }

        /// <summary>
        /// Pass thru constructor
        /// </summary>
        public IO64InputHolidayTimeZoneTableCollection()
        {

        }

        /// <summary>
        /// Pass thru constructor
        /// </summary>
        /// <param name="data"></param>
        public IO64InputHolidayTimeZoneTableCollection(IEnumerable<IO64InputHolidayTimeZoneTable> data) : base(data)
        {
        }

        /// <summary>
        /// Pass thru constructor
        /// </summary>
        /// <param name="panelId"></param>
        /// <param name="data"></param>
        public IO64InputHolidayTimeZoneTableCollection(uint panelId, IEnumerable<IO64InputHolidayTimeZoneTable> data) : base(data)
        {
            // When no data is given, a single all-zero entry is added for the panel, so the
            // collection is never empty after this constructor runs.
            if (Data.Count == 0)
            {
                Data.Add(new IO64InputHolidayTimeZoneTable()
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
