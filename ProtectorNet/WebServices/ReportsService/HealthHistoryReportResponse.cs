/*
 * Pages HealthHistory records through ReportResponse, forwarding paging values and results to its
 * base constructor.
 */
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService;

public class HealthHistoryReportResponse : ReportResponse<HealthHistory>
{
    public HealthHistoryReportResponse() : base() { }
    public HealthHistoryReportResponse(int totalPages, int currentPage, int pageSize, List<HealthHistory> results) 
        : base(totalPages, currentPage, pageSize, results)
    { }
}
