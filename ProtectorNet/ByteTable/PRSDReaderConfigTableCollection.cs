/*
 * Groups reader configuration rows. Validation allows at most eight rows, and ordered reads sort
 * the rows by ReaderNum.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSDReaderConfigTableCollection : TableCollection<PRSDReaderConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // With 9 rows, the single result's message is the localized template filled with the
            // limit 8 and the actual count 9. With 8 or fewer rows, the returned list is empty.
            if(Count > 8) results.Add(new ValidationResult(string.Format(ByteTables.Reader_MaximumConfigEntries, 8, Count)));

            return results;
        }

        public override IOrderedEnumerable<PRSDReaderConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.ReaderNum);
        }

        public PRSDReaderConfigTableCollection()
        {

        }

        public PRSDReaderConfigTableCollection(uint panelId, IEnumerable<PRSDReaderConfigTable> data) : base(data)
        {

        }
    }
}
