using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Result for one table on one panel: its validation results and where its data was written.
    /// </summary>
    public class PanelSpecificTableInfo
    {
        internal PanelSpecificTableInfo()
        {
            // An empty list means valid. IsValid ignores entries equal to
            // ValidationResult.Success.
            ValidationResults = new List<ValidationResult>();
        }

        /// <summary>
        /// list of all the validation results
        /// </summary>
        internal List<ValidationResult> ValidationResults { get; set; }

        /// <summary>
        /// Path to the table data on the file system
        /// </summary>
        internal string PathToTable { get; set; }

        /// <summary>
        /// bool indicating whether this table and panel combination had validation errors
        /// </summary>
        internal bool IsValid { get => !ValidationResults.Where(a => a != ValidationResult.Success).Any(); }
    }
}
