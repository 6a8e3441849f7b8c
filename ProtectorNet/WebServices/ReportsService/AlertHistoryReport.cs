/*
 * Holds a flat alert row, whose acknowledgement fields may be absent, and the paged response type
 * that wraps AlertHistory records.
 */
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService;

public class AlertHistoryCSV
{
    public DateTime Date { get; set; }
    public string Message { get; set; }
    /// <summary>
    /// The date and admin id are nullable, so a row can exist with no acknowledgement recorded.
    /// </summary>
    public DateTime? AcknowledgementDate { get; set; }
    public int? AcknowledgementAdminId { get; set; }
    public string AcknowledgementAdmin { get; set; }
    public string AcknowledgementMessage { get; set; }
}

public class AlertHistoryReportResponse : ReportResponse<AlertHistory> 
{
    public AlertHistoryReportResponse() : base() { }
    /// <summary>
    /// Passes the paging values and the page of results straight to ReportResponse.
    /// </summary>
    public AlertHistoryReportResponse(int totalPages, int currentPage, int pageSize, List<AlertHistory> results) 
        : base(totalPages, currentPage, pageSize, results)
    {
    }
}
