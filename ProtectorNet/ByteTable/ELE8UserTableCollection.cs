/*
 * Validates and orders the full set of user rows for one panel. Validate gathers three
 * collection-level checks, and AsOrdered sorts rows by site code and then by card number.
 */
using ProtectorNet.Lang;
using ProtectorNet.NetworkingHeleprs;
using System.ComponentModel.DataAnnotations;
namespace ProtectorNet.ByteTable
{
    public class ELE8UserTableCollection : TableCollection<ELE8UserTable>
    {
        /// <summary>
        /// The largest number of distinct non-null site codes one user table may hold.
        /// </summary>
        private const int MaxSiteCodes = 90;

        public ELE8UserTableCollection() : base()
        {
        }

        public ELE8UserTableCollection(IEnumerable<ELE8UserTable> data) : base(data)
        {
        }

        /// <summary>
        /// When no rows are given, adds one placeholder row for the panel with zero keys, site
        /// code, card number and PIN, so later steps always see at least one row.
        /// </summary>
        public ELE8UserTableCollection(uint panelId, IEnumerable<ELE8UserTable> data) : base(data)
        {
            if (Data.Count == 0)
                Data.Add(new ELE8UserTable() {
                    PanelId = (int)panelId,
                    SiteCode = 0,
                    CardNumber = 0,
                    UserId = 0,
                    ExpiresOn = new DateTime(2009, 1, 1),
                    UserPinNumber = 0
                });
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            // Allows up to 100000 rows and requires every PanelId to match the first row's, or 0
            // when empty. ValidateSiteCodeCount returns null on success, which is
            // ValidationResult's success value, so the list can hold nulls for passing checks.
            results.Add(ValidateMaxCapacity(100000));
            results.Add(ValidateColumnShouldbeConsistent(nameof(ELE8UserTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            results.Add(ValidateSiteCodeCount(MaxSiteCodes));
            return results;
        }
        
        private ValidationResult ValidateSiteCodeCount(int MaxSiteCodes)
        {
            // The parameter hides the constant of the same name. Rows with site codes 1, 1, 2 and
            // null count as 2 distinct codes.
            var distinctSiteCodeCount = this
                .Select(a => a.SiteCode)
                .Where(a => a is not null)
                .Distinct()
                .Count()
                ;

            if (distinctSiteCodeCount > MaxSiteCodes)
                return new ValidationResult(
                    string.Format(
                        ByteTables.User_MaxSiteCodes
                        ,distinctSiteCodeCount
                        , MaxSiteCodes
                    )
                    , new List<string> { nameof(ELE8UserTable.SiteCode) }
                );

            return null;
        }

        public override IOrderedEnumerable<ELE8UserTable> AsOrdered()
        {
            // Null keys sort before any value under the default comparer for both SiteCode and
            // UnsignedCardNumber.
            return this
                .OrderBy(a => a.SiteCode)
                .ThenBy(a => a.UnsignedCardNumber)
                ;
        }
    }
}
