/*
 * Holds one panel table's path, version and validation results, and reports the table as valid
 * when every result is ValidationResult.Success.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// user table is a toggle table
    /// There are 2 of them
    /// 
    /// holiday table is a toggle table
    /// There are 2 of them
    /// 
    /// timezone table is a toggle table
    /// There are 2 of them
    /// 
    /// panel configuration table is a toggle table
    /// There are 2 of them   
    /// 
    /// panel condition table is a toggle table
    /// There are 2 of them   
    /// 
    /// panel alarm mask table is a toggle table
    /// There are 2 of them
    /// 
    /// panel siren pattern table is a toggle table
    /// There are 2 of them
    /// 
    /// panel action table is a toggle table
    /// There are 2 of them   
    /// 
    /// panel trigger action table is a toggle table
    /// There are 2 of them  
    /// 
    /// panel output function table is a toggle table
    /// There are 2 of them 
    /// 
    /// panel input function table is a toggle table
    /// There are 2 of them 
    /// 
    /// panel input modifier table is a toggle table
    /// There are 2 of them 
    /// 
    /// panel assa lockset table is a toggle table
    /// There are 2 of them
    /// 
    /// panel assa lock schedule is a toggle table
    /// There are 2 of them
    /// </summary>
    public class PanelSpecificTableInfo
    {
        /// <summary>
        /// The list starts empty, so a new instance reports IsValid as true until results are
        /// added.
        /// </summary>
        internal PanelSpecificTableInfo()
        {
            this.ValidationResults = new List<ValidationResult>();
        }

        internal List<ValidationResult> ValidationResults { get; set; }
        internal string PathToTable { get; set; }
        internal uint TableVersion { get; set; }
        internal bool IsValid
        {
            get
            {
                // ValidationResult.Success is null, so null entries count as passing and any
                // non-null result, whatever its message, makes the table invalid.
                return !this.ValidationResults.Where(a => a != ValidationResult.Success).Any();
            }
        }
    }
}
