using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Message oriented representation of the byte tables for PRS user tables. (User tables or ID tables are both the same thing)
    /// </summary>
    public class PRSUserTableCollection: TableCollection<PRSUserTable>
    {
        /// <summary>
        /// Maximum number of site codes that any one panel can hold (firmware limitation)
        /// </summary>
	    private const int MaxSiteCodes = 90;

        /// <summary>
        /// Data driven workflow to identify outcomes of different complex situations where the table data must define the behavior
        /// </summary>
        public bool SendFloorTables { get; set; }

        /// <inheritdoc/>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The panel check compares every row with the first row's PanelId, so all rows must
            // share one panel; an empty collection uses 0 as the expected value and has no rows to
            // compare.
            return new List<ValidationResult>
            {
                ValidateMaxCapacity(100000),
	            //Check that the PanelIds of all the elements in the data collection match
	            ValidateColumnShouldbeConsistent(nameof(PRSUserTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0),
	            ValidateSiteCodeCount(MaxSiteCodes)
			};
        }

        /// <summary>
        /// Sometimes a use case arises where a site code of 0 is used, as well as multiple distinct site codes used.  In such use cases the max count of distinct site code can reach 91 which is more than the allowed amount
        /// </summary>
        private ValidationResult ValidateSiteCodeCount(int MaxSiteCodes)
        {
            // Null site codes are not counted, but 0 is a distinct code. For example, codes {0, 5,
            // 5, null} count as 2.
            var count = this.Select(a => a.SiteCode).Where(a => a.HasValue).Distinct().Count();
	        // The parameter hides the class constant of the same name, so the limit is whatever
	        // the caller passes. The method returns null when the count is within the limit.
	        return count > MaxSiteCodes ? new ValidationResult(string.Format(ByteTables.User_MaxSiteCodes, count, MaxSiteCodes), new List<string> {nameof(PRSUserTable.SiteCode)}) : null;
        }

        /// <summary>
        /// Default Constructor for Table Collection Class
        /// </summary>
        public PRSUserTableCollection()
        {
        }

        /// <summary>
        /// Constructor for Table Collection Class with valid initial data
        /// </summary>
        /// <param name="data">Data in order to intialize the table with</param>
        public PRSUserTableCollection(IEnumerable<PRSUserTable> data) : base(data)
        {
        }

        /// <summary>
        /// Constructor for Table Collection Class with valid initial data and panelId - This ensures that the payload has the minimum empty table size which is 1 slot even if the table is empty
        /// </summary>
        /// <param name="panelId">Panel Serial Number</param>
        /// <param name="data">Data in order to intialize the table with</param>
        public PRSUserTableCollection(uint panelId, IEnumerable<PRSUserTable> data) : base(data)
        {
            // An empty table still gets one placeholder row so the payload keeps its minimum
            // one-slot size. The placeholder uses zeros for ids, card, PIN, time zones and holiday
            // groups, and an expiry date already in the past. The cast to int wraps panel numbers
            // above int.MaxValue to negative values.
            if (Data.Count == 0)
                Data.Add(new PRSUserTable
                {//Fields required for an empty table space
                    PanelId = (int)panelId,
                    SiteCode = 0,
                    CardNumber = 0,
                    UserId = 0,
                    UserHolidayGroupReader1 = 0,
                    UserHolidayGroupReader2 = 0,
                    UserHolidayGroupReader3 = 0,
                    UserHolidayGroupReader4 = 0,
                    UserHolidayGroupReader5 = 0,
                    UserHolidayGroupReader6 = 0,
                    UserHolidayGroupReader7 = 0,
                    UserHolidayGroupReader8 = 0,
                    UserPinNumber = 0,
                    TimeZoneReader1 = 0,
                    TimeZoneReader2 = 0,
                    TimeZoneReader3 = 0,
                    TimeZoneReader4 = 0,
                    TimeZoneReader5 = 0,
                    TimeZoneReader6 = 0,
                    TimeZoneReader7 = 0,
                    TimeZoneReader8 = 0,
                    ExpiresOn = new DateTime(2009, 1, 1),
                });
        }

        /// <inheritdoc/>
        public override IOrderedEnumerable<PRSUserTable> AsOrdered()
        {
            // Card numbers are sorted as unsigned, so a card stored as -1 (4294967295) sorts after
            // every smaller card. Rows with a null SiteCode sort first.
            return this.OrderBy(a => a.SiteCode).ThenBy(a => a.UnsignedCardNumber);
        }
    }
}
