/*
 * Checks a collection of user-name rows against a row limit, a shared PanelId, unique site-code
 * and card-number pairs, and each row's own checks, and orders rows by site code then card number.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;
using ProtectorNet.ByteTools;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.ByteTable
{
    public class ODMUserNameTableCollection : TableCollection<ODMUserNameTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The first row's PanelId, or 0 when empty, is the value passed as expected for every
            // row.
            var results = new List<ValidationResult>
            {
                ValidateMaxCapacity(100000),
                ValidateColumnShouldbeConsistent(nameof(ODMUserNameTable.PanelId), a => a.PanelId, this.Count > 0 ? this[0].PanelId : 0)
            };

            // Two rows with the same site code and card number, e.g. site 5 card 1200 twice, add
            // one error naming both fields; otherwise a success entry is added.
            if (this.GroupBy(a => new { a.SiteCode, a.CardNumber }).Where(b => b.Count() > 1).Any())
                results.Add(new ValidationResult(ByteTables.User_DuplicateCredential, new List<string> { nameof(ODMUserNameTable.SiteCode), nameof(ODMUserNameTable.CardNumber) }));
            else
                results.Add(ValidationResult.Success);

            results.AddRange(ValidateChildObjects());
            return results;
        }

        public override IOrderedEnumerable<ODMUserNameTable> AsOrdered()
        {
            return this.OrderBy(a => a.SiteCode).ThenBy(a => a.CardNumber);
        }

        public ODMUserNameTableCollection() : base()
        { }

        public ODMUserNameTableCollection(IEnumerable<ODMUserNameTable> data) : base(data)
        { }
    }
}
