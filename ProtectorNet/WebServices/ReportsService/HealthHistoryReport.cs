/*
 * The health history request types add an optional status to the DateRangeReport fields.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebServices.ReportsService
{
    public class HealthHistoryReportBase : DateRangeReport
    {
        /// <summary>
        /// Nullable, so a request may leave the status unset.
        /// </summary>
        public HealthStatus? Status { get; set; }
    }

    public class HealthHistoryReport : HealthHistoryReportBase
    {
    }

    public class HealthHistoryReportCSV : HealthHistoryReportBase
    {
    }

    public class HealthHistoryReportHTML : HealthHistoryReportBase
    {
    }
}
