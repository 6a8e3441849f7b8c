/*
 * Paging fields inherited by every report request here and by some responses;
 * ReportQueryModelBinder fills both from integer query values.
 */
using System.ComponentModel;

namespace ProtectorNet.WebServices.ReportsService;

public abstract class ReportBase
{
    [Description("Current Page Number")]
    public int CurrentPage { get; set; }

    [Description("Number of Records Per Page")]
    public int PageSize { get; set; }
}
