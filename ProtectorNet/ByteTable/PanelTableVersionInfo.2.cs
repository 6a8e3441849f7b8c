using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Groups the tables generated for one panel at one revision.
    /// </summary>
    public class PanelTableVersionInfo
    {
        internal PanelTableVersionInfo()
        {
            // Starts as an empty dictionary keyed by an int, so callers can add entries without a
            // null check.
            TableInfo = new();
        }

        /// <summary>
        /// panel these tables were generated for
        /// </summary>
        internal uint PanelId { get; set; }

        /// <summary>
        /// the revision of tables that this panel was built with
        /// </summary>
        internal uint VersionNumber { get; set; }

        /// <summary>
        /// List of all the tables that were generated plus any validation errors that may have occured
        /// </summary>
        internal Dictionary<int, PanelSpecificTableInfo> TableInfo { get; set; }
    }
}
