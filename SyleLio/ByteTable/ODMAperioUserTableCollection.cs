/*
 * Holds one panel's user rows and checks them as a set. Validate builds a list of results in a
 * fixed order: a capacity check with limit 100000, a check that every row has the same PanelId, a
 * check that no two rows share a SiteCode and CardNumber pair, and then the results of
 * ValidateChildObjects. AsOrdered sorts rows by site code and then by the signed card number. The
 * constructor that takes a panel id puts a placeholder user 0 into a collection that would
 * otherwise be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers;
using ProtectorNet.Alarm.Abstract;

namespace ProtectorNet.ByteTable
{
    public class ODMAperioUserTableCollection : TableCollection<ODMUserTable>
    {
        const int MaxSiteCodes = 90;

        /// <summary>
        /// ValidationResult.Success is null, so the returned list mixes null entries with real
        /// errors, and callers must skip the nulls.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>() { ValidateMaxCapacity(100000) };
            // Each row's PanelId is compared with the first row's, or with 0 when there are no
            // rows. The grouping below relies on value equality of the anonymous type, so two rows
            // that both have a null SiteCode and the same CardNumber also count as duplicates.
            results.Add(ValidateColumnShouldbeConsistent(nameof(ODMUserTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            // DuplicateCredentials currently matters only for card cred on the UL system.
            if (this.GroupBy(a => new { a.SiteCode, a.CardNumber }).Where(b => b.Count() > 1).Any())
                    results.Add(new ValidationResult(ProtectorNet.Lang.ByteTables.User_DuplicateCredential, new List<string>() { nameof(ODMUserTable.SiteCode), nameof(ODMUserTable.CardNumber) }));
            else
                    results.Add(ValidationResult.Success);
            results.AddRange(ValidateChildObjects());
            return results;
        }

        /// <summary>
        /// This applies only for MultiSiteCode rule
        /// Total count cannnot be more than 90.
        /// See EnrollmentRuleset.AperioUserTableMultiSiteCode for rule implementation
        /// </summary>
        /// <param name="MaxSiteCodes"></param>
        /// <returns></returns>
        private ValidationResult ValidateSiteCodeCount(int MaxSiteCodes)
        {
            // Counts distinct non-null site codes. For example, 5, 5, 9 and null give 2. It
            // returns an error only when the count is above the limit passed in, and returns null
            // otherwise. The parameter hides the class constant of the same name.
            int Count = this.Select(a => a.SiteCode).Where(a => a.HasValue).Distinct().Count();
            if (Count > MaxSiteCodes)
                return new ValidationResult(string.Format(ProtectorNet.Lang.ByteTables.User_MaxSiteCodes, Count, MaxSiteCodes), new List<string>() { nameof(ODMUserTable.SiteCode) });
            else
                return null;
        }

        public override IOrderedEnumerable<ODMUserTable> AsOrdered()
        {
            // Nulls sort before any value for both keys. This sort uses the signed CardNumber, so
            // a card number stored as -1 comes before 1.
            return this.OrderBy(a => a.SiteCode).ThenBy(a => a.CardNumber);
        }
        public ODMAperioUserTableCollection() { }
        public ODMAperioUserTableCollection(IEnumerable<ODMUserTable> data) : base(data) { }

        // Constructor to Manage user 0 that's not configurable
        public ODMAperioUserTableCollection(uint panelId, IEnumerable<ODMUserTable> data) : base(data)
        {
            // The placeholder is added only when Data is still empty after the base constructor,
            // so non-empty input gets no user 0. Its site code, card number, PIN, reader time
            // zones and holiday groups are all 0.
            if (Data.Count == 0)
            {
                this.Data.Add(new ODMUserTable
                {
                    PanelId = (int)panelId,
                    SiteCode = 0,
                    CardNumber = 0,
                    UserId = 0,
                    ExpiresOn = new DateTime(2009, 1, 1),
                    TimeZoneReader1 = 0,
                    TimeZoneReader2 = 0,
                    TimeZoneReader3 = 0,
                    TimeZoneReader4 = 0,
                    TimeZoneReader5 = 0,
                    TimeZoneReader6 = 0,
                    TimeZoneReader7 = 0,
                    TimeZoneReader8 = 0,
                    UserHolidayGroupReader1 = 0,
                    UserHolidayGroupReader2 = 0,
                    UserHolidayGroupReader3 = 0,
                    UserHolidayGroupReader4 = 0,
                    UserHolidayGroupReader5 = 0,
                    UserHolidayGroupReader6 = 0,
                    UserHolidayGroupReader7 = 0,
                    UserHolidayGroupReader8 = 0,
                    UserPinNumber = 0
                });
            }
        }
    }
}
