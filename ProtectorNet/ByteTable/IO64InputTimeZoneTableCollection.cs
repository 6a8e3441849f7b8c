using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Standard container for Input Time Zone table object
    /// </summary>
    public class IO64InputTimeZoneTableCollection : TableCollection<IO64InputTimeZoneTable>
    {
        /// <summary>
        /// Initializes Index values to be used by the tables
        /// </summary>
        private void PopulateIndexValues()
        {
            // Numbers each distinct TimeZoneId run in Data order, starting at 0. For example, the
            // ids 7,7,9 give 0,0,1.
            int iIndex = 0;

            int iLastTimeZoneIndex = -1;
            foreach (var item in this.Data)
            {
                if (iLastTimeZoneIndex == -1)
                {
                    iLastTimeZoneIndex = item.TimeZoneId;
                }
                // The numbering uses Data order, not AsOrdered, so only runs that are next to each
                // other count as the same time zone.
                if (iLastTimeZoneIndex != item.TimeZoneId)
                {
                    iLastTimeZoneIndex = item.TimeZoneId;
                    iIndex++;
                }
                item.Index = iIndex;
            }
        }

        /// <summary>
        /// Standard validation template
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            validationResults.Add(ValidateColumnShouldbeConsistent(nameof(IO64InputTimeZoneTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));


            // validate over the allowed 5 time span max per each day of week per each time zone
            foreach (var group in this.GroupBy(a => new { Index = a.TimeZoneId, DOW = a.DayOfWeek}))
            {
                if (group.Count() > 5)
                {
                    // The day number is cast to System.DayOfWeek, so 0 is shown as Sunday.
                    validationResults.Add(new ValidationResult(string.Format(ByteTables.TimeZone_ExceededSpans, group.Key.Index, (DayOfWeek)group.Key.DOW, group.Count(), 5u)));
                }
            }
            

            validationResults.AddRange(ValidateChildObjects());

            return validationResults;
        }

        public override IOrderedEnumerable<IO64InputTimeZoneTable> AsOrdered()
        {
            // The formatter relies on entries of the same zone and day being next to each other,
            // with times rising.
            return this.OrderBy(a => a.TimeZoneId)
                .ThenBy(a => a.DayOfWeek)
                .ThenBy(a => a.Hour)
                .ThenBy(a => a.Min);
        }

        /// <summary>
        /// Regular constructors to be used, usually when some data passed from the outside
        /// </summary>
        #region Constructors

        public IO64InputTimeZoneTableCollection()
        {
        }

        public IO64InputTimeZoneTableCollection(IEnumerable<IO64InputTimeZoneTable> data) : base(data)
        {
            PopulateIndexValues();
        }

        public IO64InputTimeZoneTableCollection(uint panelId, IEnumerable<IO64InputTimeZoneTable> data)
            : base(data)
        {
            PopulateIndexValues();
        }

        #endregion
    }
}
