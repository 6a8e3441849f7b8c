/*
 * Holds output configuration rows, orders them by IndexOnPanel and limits the table to 64 entries.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Standard container returns config table as a collection
    /// </summary>
    public class IO64OutputConfigTableCollection : TableCollection<IO64OutputConfigTable>
    {
        public IO64OutputConfigTableCollection()
        {
        }

        public IO64OutputConfigTableCollection(IEnumerable<IO64OutputConfigTable> data) : base(data)
        {
        }

        public IO64OutputConfigTableCollection(uint panelId, IEnumerable<IO64OutputConfigTable> data) : base(data)
        {
        }

        public override System.Linq.IOrderedEnumerable<IO64OutputConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.IndexOnPanel);
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            // Only the row count is checked here; ValidateChildObjects is not called, so row
            // Validate methods do not run through this collection. A table of 64 rows passes and
            // 65 fails.
            if (Count > 64)
            {
                validationResults.Add(new ValidationResult(string.Format(ByteTables.Output_MaximumConfigEntries, 64, Count)));
            }
            return validationResults;
        }
    }
}
