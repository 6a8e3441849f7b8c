/*
 * Paging fields shared by every report request: which page to return and how many records go on
 * each page.
 */
using System.ComponentModel;

namespace ProtectorNet.Reports
{
    public abstract class ReportBase
    {
        [Description("Current Page Number")]
        public int CurrentPage { get; set; }
        [Description("Number of Records Per Page")]
        public int PageSize { get; set; }
    }
}
